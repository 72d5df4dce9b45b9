#!/usr/bin/env bash
# Installs Debian's Postfix and Dovecot and starts them on 127.0.0.1 only: SMTP on port 25 and
# POP3 on port 110 for the mail domain example.test, with the users alice (password alicepass)
# and bob (password bobpass), who log in with the local part only. Both take logins only after
# STARTTLS (POP3: STLS), with a certificate for localhost that this machine's trust store, Mono's
# included, is made to trust. Run as root; safe to run twice.
# With --empty it only empties the mailboxes.
set -euo pipefail
DOMAIN=example.test
BASE=/var/mail/vhosts
VUID=5000
PASSWD=/etc/dovecot/hydrurga.passwd
CONF=/etc/dovecot/hydrurga.conf
CERT=/usr/local/share/ca-certificates/hydrurga-mail.crt
KEY=/etc/ssl/private/hydrurga-mail.key

if [ "${1:-}" = "--empty" ]; then
    find "$BASE/$DOMAIN" -type f -delete
    exit 0
fi

if ! command -v postconf >/dev/null || ! command -v dovecot >/dev/null || [ ! -e /usr/lib/dovecot/pop3 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends postfix dovecot-core dovecot-pop3d >/dev/null
fi

if [ ! -s "$KEY" ] || [ ! -s "$CERT" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -addext "subjectAltName = DNS:localhost, IP:127.0.0.1" -keyout "$KEY" -out "$CERT" 2>/dev/null
    chmod 600 "$KEY"
    update-ca-certificates >/dev/null 2>&1
fi

# One password list, read by Dovecot for POP3 and for Postfix's SMTP AUTH.
: > "$PASSWD"
: > /etc/postfix/hydrurga-mailboxes
for user in alice:alicepass bob:bobpass; do
    name=${user%%:*}
    echo "$name:{PLAIN}${user#*:}:$VUID:$VUID::$BASE/$DOMAIN/$name::" >> "$PASSWD"
    echo "$name@$DOMAIN $DOMAIN/$name/" >> /etc/postfix/hydrurga-mailboxes
    mkdir -p "$BASE/$DOMAIN/$name"/{cur,new,tmp}
done
chown -R "$VUID:$VUID" "$BASE"
chown root:dovecot "$PASSWD"
chmod 640 "$PASSWD"

cat > "$CONF" <<CONF
protocols = pop3
listen = 127.0.0.1
ssl = required
ssl_cert = <$CERT
ssl_key = <$KEY
auth_mechanisms = plain login
auth_failure_delay = 0
log_path = /var/log/dovecot.log
mail_location = maildir:~
first_valid_uid = $VUID
passdb {
  driver = passwd-file
  args = username_format=%n $PASSWD
}
userdb {
  driver = passwd-file
  args = username_format=%n $PASSWD
}
service auth {
  unix_listener /var/spool/postfix/private/auth {
    mode = 0660
    user = postfix
    group = postfix
  }
}
service anvil {
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
CONF

postconf -e \
    "myhostname = mail.$DOMAIN" \
    "mydestination = localhost" \
    "inet_interfaces = 127.0.0.1" \
    "inet_protocols = ipv4" \
    "alias_maps =" \
    "virtual_mailbox_domains = $DOMAIN" \
    "virtual_mailbox_base = $BASE" \
    "virtual_mailbox_maps = texthash:/etc/postfix/hydrurga-mailboxes" \
    "virtual_uid_maps = static:$VUID" \
    "virtual_gid_maps = static:$VUID" \
    "smtpd_sasl_auth_enable = yes" \
    "smtpd_sasl_type = dovecot" \
    "smtpd_sasl_path = private/auth" \
    "smtpd_tls_security_level = may" \
    "smtpd_tls_cert_file = $CERT" \
    "smtpd_tls_key_file = $KEY" \
    "smtpd_tls_auth_only = yes" \
    "smtpd_forbid_bare_newline = no" \
    "maillog_file = /var/log/postfix.log"
# Debian's master.cf chroots the services, and "postfix start" does not prepare the chroot.
postconf -F '*/*/chroot = n'

if pgrep -x dovecot >/dev/null; then
    dovecot -c "$CONF" reload
else
    dovecot -c "$CONF" </dev/null >>/var/log/dovecot.log 2>&1
fi
if postfix status 2>/dev/null; then
    postfix reload 2>/dev/null
else
    postfix start 2>/dev/null
fi

for port in 25 110; do
    for _ in $(seq 60); do
        greeting=$(timeout 2 bash -c "exec 3<>/dev/tcp/127.0.0.1/$port && head -c 4 <&3" 2>/dev/null || true)
        case "$greeting" in 220*|+OK*) break ;; esac
        sleep 0.5
    done
    case "$greeting" in 220*|+OK*) ;; *) echo "no greeting on port $port" >&2; exit 1 ;; esac
done
