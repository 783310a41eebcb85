/*
 * Shows a small always-on-top dialog while a Gather run writes its output to the zip path passed
 * to the constructor. Loading the form starts two things: a timer that animates the progress bar,
 * and the gather, whose Progress and Complete events report back to the form. The Progress and
 * Complete handlers may be raised off the UI thread, so each one re-dispatches itself through
 * Invoke before it touches any control. On completion the form stops the animation, maps the
 * status to exit code 0 to 3, shows a message unless silent, and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LogGatherTool
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ProgressBar progressBar1;

		private string _zipPath = string.Empty;
		/// <summary>
		/// When true, the cancel button is disabled and no completion message box is shown.
		/// </summary>
		private bool _silent;
		private Gather _gather;
		private Timer _timer;

		#region Constructor
		public MainForm(string inZipPath, bool inSilent)
		{
			_silent = inSilent;
			_zipPath = inZipPath;

			InitializeComponent();
		} // End of Constructor
		#endregion


		#region Event handler
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			Text = StringResources.Get(StringResources.RES_TITLE);
			label1.Text = StringResources.Get(StringResources.MSG_GATHERING);
			button1.Text = StringResources.Get(StringResources.RES_CANCEL);
			if (_silent)
			{
				button1.Enabled = false;
			}

			// アニメーション操作用のタイマーを作る
			_timer = new Timer();
			// Timer resolves to the Windows Forms timer, so Tick runs on the UI thread and can
			// touch progressBar1 directly.
			_timer.Interval = 500;  // 単位は[ミリ秒]
			_timer.Tick += new System.EventHandler(Timer_Tick);
			_timer.Start();

			//ギャザーのインスタンスを作る
			_gather = new Gather();
			_gather.Progress += new Gather.ProgressHandler(Gather_Progress);
			_gather.Complete += new Gather.CompleteHandler(Gather_Complete);
			// Start is called only after both handlers are attached, so no Progress or Complete
			// event can be raised unheard.
			_gather.Start(_zipPath);
		} // End of MainForm_Load


		private void Timer_Tick(object sender, System.EventArgs e)
		{
			// プログレスバーをアニメーションさせる
			if (progressBar1.Value == 100)
			{
				progressBar1.Value = 0;
			}
			else
			{
				// With steps of 5, the value reaches exactly 100 after 20 ticks (about 10 seconds
				// at 500 ms each), then wraps to 0, so it never passes the bar's default maximum
				// of 100.
				progressBar1.Value += 5;
			}
		} // End of Timer_Tick


		private void button1_Click(object sender, System.EventArgs e)
		{
			// ボタン連打によるイベントを数回発火させないよう、
			// 処理を開始したらボタンを無効化します。
			button1.Enabled = false;
			label1.Text = StringResources.Get(StringResources.MSG_CANCELING);

			// The outcome of cancelling still arrives through Gather_Complete, normally as
			// Status.Cancel.
			_gather.Cancel();

		} // End of button1_Click


		private void Gather_Progress(int inTotal, int inCurrent)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() =>
				{
					// Invoke waits for the UI thread, so this recursive call runs once, now with
					// InvokeRequired false.
					Gather_Progress(inTotal, inCurrent);
				}));
				return;
			}

			// For example, current 3 of total 10 shows "3/10".
			label2.Text = string.Format("{0}/{1}", inCurrent, inTotal);
		} // End of Gather_Progress


		private void Gather_Complete(Gather.Status inStatus)
		{
			// バックグラウンドスレッドから画面部品を直接操作はできないので、
			// まずInvokeRequiredプロパティで確認し、
			// 必要に応じてInvokeメソッドでメインスレッドで実行します。
			if (InvokeRequired)
			{
				Invoke(new Action(() =>
				{
					Gather_Complete(inStatus);
				}));
				return;
			}

			// プログレスバーをアニメーション停止して100%表示に
			_timer.Stop();
			// The bar was created in Marquee style; switching to Continuous lets the fixed value
			// of 100 show as a full bar.
			progressBar1.Style = ProgressBarStyle.Continuous;
			progressBar1.Value = 100;

			string title = StringResources.Get(StringResources.RES_TITLE);

			if(inStatus == Gather.Status.OK)
			{
				Environment.ExitCode = 0;
				if (!_silent)
				{
					MessageBox.Show(this, StringResources.Get(StringResources.MSG_COMPLETED), title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else if(inStatus == Gather.Status.Cancel)
			{
				Environment.ExitCode = 1;
				if (!_silent)
				{
					MessageBox.Show(this, StringResources.Get(StringResources.MSG_ABORTED), title, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else if(inStatus == Gather.Status.NG)
			{
				Environment.ExitCode = 2;
				if (!_silent)
				{
					MessageBox.Show(this, StringResources.Get(StringResources.MSG_FAILED), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else if (inStatus == Gather.Status.NGPart)
			{
				Environment.ExitCode = 3;
				if (!_silent)
				{
					MessageBox.Show(this, StringResources.Get(StringResources.MSG_PARTIAL_COMPLETED), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// Closing the only form ends Application.Run in Program.Main, and the process exits
			// with the code set above; a status not listed here leaves the exit code unchanged.
			Close();

		} // End of Gather_Complete
		#endregion


		#region Designer
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			button1 = new System.Windows.Forms.Button();
			progressBar1 = new System.Windows.Forms.ProgressBar();
			SuspendLayout();
			// 
			// label2
			// 
			label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)128);
			label2.Location = new System.Drawing.Point(96, 49);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(60, 17);
			label2.TabIndex = 7;
			label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(12, 9);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(225, 50);
			label1.TabIndex = 6;
			// 
			// button1
			// 
			button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			button1.Location = new System.Drawing.Point(72, 100);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(100, 27);
			button1.TabIndex = 5;
			button1.Text = "Cancel";
			button1.UseVisualStyleBackColor = true;
			button1.Click += new System.EventHandler(button1_Click);
			// 
			// progressBar1
			// 
			progressBar1.Location = new System.Drawing.Point(12, 73);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new System.Drawing.Size(225, 18);
			progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			progressBar1.TabIndex = 4;
			// 
			// MainForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(252, 140);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(button1);
			Controls.Add(progressBar1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Name = "MainForm";
			ShowIcon = false;
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			Text = "LogGatherTool";
			TopMost = true;
			Load += new System.EventHandler(MainForm_Load);
			ResumeLayout(false);
		}
		#endregion


	} // End of Class
} // End of NameSpace
