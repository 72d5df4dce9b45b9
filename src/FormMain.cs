/*
 * Main window that lists buddies and polls the mailbox in the background. UpdateByModel must run
 * once a Model is assigned: it fills the list, builds the Pop3 client and calls Timer_Tick
 * directly, and that call's finally starts the timer, which the designer leaves stopped. Each tick
 * collects the previous background result, routes mail from known buddies into chat windows
 * tracked in OpenedFormChats, and queues Receive on the thread pool with the shared Result object
 * as the hand-off. The interval grows by 2 seconds per tick up to 30 seconds and drops back to 2
 * seconds after a send.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Hydrurga
{
	/// <summary>
	/// メイン画面。
	/// </summary>
	public class FormMain : Form
	{
		/// <summary>
		/// 構成クラス。
		/// </summary>
		public Model Model;
		
		/// <summary>
		/// POP3 クライアント。
		/// </summary>
		public Pop3 Pop3;
		
		/// <summary>
		/// 画面部品を保持するコンテナ。
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// バディ一覧。
		/// </summary>
		private ListView BuddyListView;
		
		/// <summary>
		/// フレンド追加ボタン。
		/// </summary>
		private Button ButtonAddBuddy;
		
		/// <summary>
		/// 受信用タイマー。
		/// </summary>
		private System.Windows.Forms.Timer Timer;
		
		/// <summary>
		/// 接続状態のラベル。
		/// </summary>
		private Label LabelStatus;
		
		/// <summary>
		/// タイマー間隔のラベル。
		/// </summary>
		private Label LabelTimerInterval;
		
		/// <summary>
		/// 自分のメールアドレスのラベル。
		/// </summary>
		private Label LabelSelf;
		
		/// <summary>
		/// 画面を表示するクラス。
		/// </summary>
		public FormMain()
		{
			// 画面の構築
			InitializeComponent();
			
			// Model が null の間、空にしておく
			LabelSelf.Text = "";
			LabelStatus.Text = "";
			LabelTimerInterval.Text = "";
		}
		
		/// <summary>
		/// Model から画面に対してデータを反映させる。
		/// </summary>
		public void UpdateByModel()
		{
			// 自分のメールアドレスをラベルに表示する
			LabelSelf.Text = Model.Profile.EmailAccounts[0].Address;

			// フレンドリストの ListView を空にし、書き直す
			BuddyListView.Items.Clear();
			// Items are built in the order of Model.Buddies, so a ListView index maps back to its
			// buddy through ElementAt in the double-click handler; the Clear above also removes
			// the designer's placeholder items.
			List<ListViewItem> lItems = new List<ListViewItem>();
			foreach (Buddy b in Model.Buddies) {
				ListViewItem i = new ListViewItem(b.EmailAddress);
				lItems.Add(i);
			}
			
			// リストを ListView へ注ぎ込む。
			BuddyListView.Items.AddRange(lItems.ToArray());
			
			// Pop3 を初期化する。
			Pop3 = new Pop3(
				Model.Self,
				Model.GetPop3ServerAddress(EmailAddressParser.GetServerName(Model.Self.Address))
			);
			
			// 一度タイマーを呼ぶ
			Timer_Tick(this, null);
			
			// インターバルを最速にしておく
			TimerSpeedTop();
		}

		/// <summary>
		/// バディ一覧でダブルクリックされた際の処理。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BuddyListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// 選択項目がないなら抜ける
			if(BuddyListView.SelectedIndices.Count != 1){
				// Having no item selected or several items selected both leave without opening
				// anything.
				return;
			}
			
			// 選択されたインデックスからバディを得る
			Buddy b = Model.Buddies.ElementAt(BuddyListView.SelectedIndices[0]);
			
			// メール送受信ウインドウが開かれているかどうか
			if(OpenedFormChats.ContainsKey(b)){
				// Buddy has no Equals override, so the dictionary matches by instance;
				// Model.Buddies and BuddyDict hold the same instances, so a window opened here is
				// found again by Timer_Tick.
				OpenedFormChats[b].Activate();
				return;
			}
				
			// メール送受信ウインドウを開く
			FormChat f = new FormChat();
			
			// データモデルを引き渡す
			f.Model = Model;
			// The window keeps its Buddy so FormChat_FormClosed can remove the right dictionary
			// entry.
			f.Buddy = b;
			
			// 通信クラスを準備
			f.Smtp = new Smtp(
				Model.Self,
				Model.GetSmtpServerAddress(EmailAddressParser.GetServerName(Model.Self.Address))
			);
			
			// タイマー速度復元の紐付け
			f.Smtp.Sent += this.TimerSpeedTop;
			
			// ウインドウにバディのアドレスをタイトルとして表示する
			f.Text = b.EmailAddress;
			
			// 画面が閉じられた際に、開かれたウインドウリストから削除する紐付け
			f.FormClosed += FormChat_FormClosed;
			
			// 画面を開き、アクティブにする
			f.Show();
			f.Activate();
			
			// 開かれたウインドウリストに追加する
			OpenedFormChats.Add(b, f);
		}
		
		/// <summary>
		/// 開かれているウインドウのリスト。
		/// </summary>
		public Dictionary<Buddy, FormChat> OpenedFormChats = new Dictionary<Buddy, FormChat>();
		
		/// <summary>
		/// メール送受信ウインドウが閉じられた際の処理。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormChat_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Only FormChat senders are handled; anything else is ignored.
			FormChat f = sender as FormChat;
			if (f == null) {
				return;
			}
			
			// Removing the entry lets a later double-click or incoming mail open a fresh window
			// instead of activating a closed one.
			OpenedFormChats.Remove(f.Buddy);
		}

		/// <summary>
		/// フレンド追加ボタンを押した際の処理。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ButtonAddBuddy_Click(object sender, EventArgs e)
		{
			// フレンド追加画面を呼出し
			using (FormAddBuddy f = new FormAddBuddy()) {
				// The dialog is disposed when ShowDialog returns, so the AddBuddy subscription
				// ends with it.
				f.Model = Model;
				
				// フレンド追加画面で追加ボタンを押された場合には、ここが呼ばれる
				f.AddBuddy += this.AddBuddyHandler;
				
				// フレンド追加画面を表示する
				f.ShowDialog(this);
			}
		}
		
		/// <summary>
		/// フレンド追加ボタンを押された場合に呼ばれる処理。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="EmailAddress"></param>
		/// <returns></returns>
		bool AddBuddyHandler(object sender, string EmailAddress)
		{
			// 同じアドレスが存在するか
			if (Model.BuddyDict.ContainsKey(EmailAddress)) {
				// BuddyDict compares addresses case-insensitively, so an address that differs only
				// in case is also rejected; Model.AddBuddy would otherwise throw on the duplicate
				// key.
				return false;
			}

			// 新規バディを作って追加する
			Buddy b = new Buddy() {
				EmailAddress = EmailAddress
			};
			// Adds to both the lookup dictionary and the stored buddy list; the UpdateByModel call
			// below then rebuilds Pop3 and forces an immediate poll.
			Model.AddBuddy(b);

			// リストを更新する
			UpdateByModel();
			
			// 成功
			return true;
		}
		
		/// <summary>
		/// 受信処理。別スレッドへ分離する。
		/// </summary>
		/// <param name="state"></param>
		static void Receive(object state)
		{
			// 状態を得る
			State s = state as State;
			// Runs on a thread-pool thread and touches no controls; its only output is written
			// into the shared Result, so without one it has nowhere to report.
			if (s.Result == null) {
				return;
			}
		
			// 結果バッファ
			Result r = s.Result;
			// Stays null if any step below throws, and Timer_Tick later shows that as Offline.
			ReceivedMailMessage[] rm = null;

			try {
				// 必須ではないもの
				if (s == null) {
					return;
				}
				
				// 必須であるもの
				
				if (s.Model == null) {
					return;
				}
				if (s.Pop3 == null) {
					return;
				}

				// メール受信クラス内
				Model m = s.Model;
				Pop3 p = s.Pop3;
				// Two separate POP3 sessions follow: one lists message numbers, the next retrieves
				// only the uncached ones. If every message is cached, an empty array is still
				// passed and an empty, non-null result comes back, which counts as Online.
				MailMessageIdAndLength[] idlengths = p.GetIdAndLengths();
				
				// キャッシュが存在しないメールのリストを得る
				List<int> nonCachedIds = new List<int>();
				foreach (MailMessageIdAndLength l in idlengths) {
					if (! m.MailMessageCache.ContainsKey(l.Id)) {
						nonCachedIds.Add(l.Id);
					}
				}

				// キャッシュが存在しないメールを受信する
				rm = p.Receive(nonCachedIds.ToArray());
			} catch {
				// 単にこのスレッドを終わらせる
			} finally {
				// Both fields change under the lock Timer_Tick takes, so the UI thread never sees
				// Finished set without the matching Messages; being in finally, Finished becomes
				// true even after an exception and polling can resume.
				Monitor.Enter(r);
				try {
					r.Messages = rm;
					r.Finished = true;
				} finally {
					Monitor.Exit(r);
				}
			}
		}

		/// <summary>
		/// 結果。
		/// </summary>
		private Result Result = new Result() { Finished = true, };

		/// <summary>
		/// 定期的に呼ばれる。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Timer_Tick(object sender, EventArgs e)
		{
			// タイマーを停止する
			Timer.Stop();
			
			// The outer finally restarts the timer on every path, including the early returns.
			try {
				// Pop3 クライアントが存在しないなら、何もしない
				if (Pop3 == null) {
					return;
				}

				// Result の読み書きを他のメソッドからジャマされないようにロックする
				if (Monitor.TryEnter(Result)) {
					// TryEnter does not wait: if the worker holds the lock, this tick skips all
					// work rather than blocking the UI thread.
					try {
						// もし未処理の応答があるなら
						// いったん待機する
						if (! Result.Finished) {
							// A receive is still running, so no new one is queued; the timer still
							// slows down.
							return;
						}
						
						// 受信したメールがあれば
						if (Result.Messages != null) {
							try {
								ReceivedMailMessage[] rms = Result.Messages;
								// Cleared before processing, so a failure part-way through drops
								// the remaining messages instead of handing them over again on the
								// next tick.
								Result.Messages = null;
								
								// すべての受信メールについて反映処理を行なう
								foreach (ReceivedMailMessage rm in rms) {
									// Mail without a sender, without decoded text, or from an
									// address outside the buddy list is not shown but is still
									// cached below.
									if (
										rm.EmailAddress != null &&
										rm.Text != null &&
										Model.BuddyDict.ContainsKey(rm.EmailAddress)
									) {
										Buddy b = Model.BuddyDict[rm.EmailAddress];
										
										// 開かれているウインドウがなければ、
										// 新たにウインドウを開く
										if (!OpenedFormChats.ContainsKey(b)) {
											// メール送受信ウインドウを開く
											FormChat f = new FormChat();
											
											// データモデルを引き渡す
											f.Model = Model;
											f.Buddy = b;
											
											// 通信クラスを準備
											f.Smtp = new Smtp(
												Model.Self,
												Model.GetSmtpServerAddress(EmailAddressParser.GetServerName(Model.Self.Address))
											);
											
											// タイマー速度復元の紐付け
											f.Smtp.Sent += this.TimerSpeedTop;
											
											// ウインドウにバディのアドレスをタイトルとして表示する
											f.Text = b.EmailAddress;
											
											// 画面が閉じられた際に、開かれたウインドウリストから削除する紐付け
											f.FormClosed += FormChat_FormClosed;
											
											// 画面を開き、アクティブにする
											f.Show();
											f.Activate();
											
											// 開かれたウインドウリストに追加する
											OpenedFormChats.Add(b, f);
										}
			
										// 開かれているウインドウに受け取ったメールの内容を反映する
										FormChat o = OpenedFormChats[b];
										// Timer ticks are raised on the UI thread, so the window
										// can be updated directly here.
										o.Append(b, rm.Text);
									}
									
									// Message-ID をキャッシュに追加する
									Model.MailMessageCache.Add(rm.Id, rm);
								}
								
								// Online の状態にしておく
								LabelStatus.Text = "Online";
							} catch {
								// なんらかの点で失敗
								LabelStatus.Text = "Offline";
							}
							
							// 現在の通知は処理が終わった
							Result.Messages = null;
						} else {
							// 繋がらず、空だった
							LabelStatus.Text = "Offline";
						}
	
						// 通知クラスに今回の処理を予約しておく
						Result.Finished = false;
						// Finished is reset before queuing so the next ticks wait for this worker;
						// the State hands it the current Model, Pop3 and this same Result
						// instance.
						ThreadPool.QueueUserWorkItem(
							new WaitCallback(Receive),
							new State() {
								Model = this.Model,
								Pop3 = this.Pop3,
								Result = this.Result
							}
						);
					} finally {
						Monitor.Exit(Result);
					}
				}
			} finally {
				// Every tick lengthens the interval, successful or not; only TimerSpeedTop
				// shortens it.
				TimerSpeedDown();
					
				// タイマーを再開する
				Timer.Start();
			}
		}
		
		/// <summary>
		/// タイマーの速度を最速にする。
		/// </summary>
		public void TimerSpeedTop()
		{
			// Example: 10000 becomes 2000 and the label shows 2000; at 2000 or less nothing
			// changes, the label included.
			if (Timer.Interval <= 2000) {
				return;
			}
			Timer.Interval = 2000;
			
			LabelTimerInterval.Text = Timer.Interval.ToString();
		}
		
		/// <summary>
		/// タイマーの速度を下げる。
		/// </summary>
		public void TimerSpeedDown()
		{
			// Steps from 2000 by 2000: 2000, 4000 and so on up to 30000, where it stays. The
			// designer's 10000 becomes 12000 on the first tick, and anything below 2000 is raised
			// to 2000.
			if (Timer.Interval >= 30000) {
				return;
			}
			if (Timer.Interval < 2000) {
				Timer.Interval = 2000;
			} else {
				Timer.Interval += 2000;
			}
			LabelTimerInterval.Text = Timer.Interval.ToString();
		}
		
		/// <summary>
		/// 使用中のリソースを解放する。
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// components owns the Timer, so disposing it also stops polling.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// 画面部品を初期化する。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ListViewItem listViewItem1 = new ListViewItem("Myself");
			ListViewItem listViewItem2 = new ListViewItem("Mock1");
			ListViewItem listViewItem3 = new ListViewItem("Mock2");
			this.BuddyListView = new ListView();
			this.ButtonAddBuddy = new Button();
			this.Timer = new System.Windows.Forms.Timer(this.components);
			this.LabelStatus = new Label();
			this.LabelTimerInterval = new Label();
			this.LabelSelf = new Label();
			this.SuspendLayout();
			
			// BuddyListView
			this.BuddyListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.BuddyListView.Items.AddRange(new ListViewItem[] {
				listViewItem1,
				listViewItem2,
				listViewItem3});
			this.BuddyListView.Location = new System.Drawing.Point(12, 59);
			this.BuddyListView.Name = "BuddyListView";
			this.BuddyListView.Size = new System.Drawing.Size(168, 380);
			this.BuddyListView.TabIndex = 3;
			this.BuddyListView.TileSize = new System.Drawing.Size(164, 32);
			this.BuddyListView.UseCompatibleStateImageBehavior = false;
			this.BuddyListView.View = View.Tile;
			this.BuddyListView.MouseDoubleClick += new MouseEventHandler(this.BuddyListView_MouseDoubleClick);
			
			// ButtonAddBuddy
			this.ButtonAddBuddy.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.ButtonAddBuddy.Location = new System.Drawing.Point(105, 30);
			this.ButtonAddBuddy.Name = "ButtonAddBuddy";
			this.ButtonAddBuddy.Size = new System.Drawing.Size(75, 23);
			this.ButtonAddBuddy.TabIndex = 2;
			this.ButtonAddBuddy.Text = "Add Buddy";
			this.ButtonAddBuddy.UseVisualStyleBackColor = true;
			this.ButtonAddBuddy.Click += new EventHandler(this.ButtonAddBuddy_Click);
			
			// Timer
			this.Timer.Interval = 10000;
			this.Timer.Tick += new EventHandler(this.Timer_Tick);
			
			// LabelStatus
			this.LabelStatus.AutoSize = true;
			this.LabelStatus.Location = new System.Drawing.Point(12, 35);
			this.LabelStatus.Name = "LabelStatus";
			this.LabelStatus.Size = new System.Drawing.Size(41, 12);
			this.LabelStatus.TabIndex = 1;
			this.LabelStatus.Text = "Status";
			
			// LabelTimerInterval
			this.LabelTimerInterval.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.LabelTimerInterval.AutoSize = true;
			this.LabelTimerInterval.Location = new System.Drawing.Point(12, 442);
			this.LabelTimerInterval.Name = "LabelTimerInterval";
			this.LabelTimerInterval.Size = new System.Drawing.Size(83, 12);
			this.LabelTimerInterval.TabIndex = 4;
			this.LabelTimerInterval.Text = "TimerInterval";
			
			// LabelSelf
			this.LabelSelf.AutoSize = true;
			this.LabelSelf.Location = new System.Drawing.Point(12, 9);
			this.LabelSelf.Name = "LabelSelf";
			this.LabelSelf.Size = new System.Drawing.Size(29, 12);
			this.LabelSelf.TabIndex = 0;
			this.LabelSelf.Text = "Self";
			
			// FormMain
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(192, 463);
			this.Controls.Add(this.LabelSelf);
			this.Controls.Add(this.LabelTimerInterval);
			this.Controls.Add(this.LabelStatus);
			this.Controls.Add(this.ButtonAddBuddy);
			this.Controls.Add(this.BuddyListView);
			this.Name = "FormMain";
			this.Text = "Hydrurga";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
	
	/// <summary>
	/// 状態管理用クラス。
	/// </summary>
	public class State
	{
		/// <summary>
		/// モデル。
		/// </summary>
		public Model Model;
		
		/// <summary>
		/// POP3 クライアント。
		/// </summary>
		public Pop3 Pop3;
		
		/// <summary>
		/// 受信結果。
		/// </summary>
		public Result Result;
	}
	
	/// <summary>
	/// 結果クラス。
	/// </summary>
	public class Result
	{
		/// <summary>
		/// 完了したか。
		/// </summary>
		public bool Finished;
		
		/// <summary>
		/// メッセージ。
		/// </summary>
		public ReceivedMailMessage[] Messages;
	}
}
