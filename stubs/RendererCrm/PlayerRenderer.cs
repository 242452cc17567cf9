// Plain stand-in for the maker's video renderer (RendererCrm), which is not rebuilt here: no
// video is drawn. It shows the title, the played time, the paused state and the subtitle due,
// and when the nominal playing time of the source runs out it sends Stop from its timer thread.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PlayerCrm;
using RemoteWidgets;

namespace RendererCrm
{
    public class PlayerRenderer : RemoteControl
    {
        private const int TickMilliseconds = 200;

        private System.Threading.Timer timer;
        private object timerLock = new object();
        private Stopwatch playedTime = new Stopwatch();
        private MoviePlayer player;
        private string title;
        private bool ended;

        public bool IsPlaying { get; private set; }

        public bool IsPaused { get { return IsPlaying && !playedTime.IsRunning; } }

        public void StartPlayer(MoviePlayer player, string title, EventArgs track)
        {
            StopPlayer();
            this.player = player;
            this.title = title;
            ended = false;
            IsPlaying = true;
            playedTime.Restart();
            timer = new System.Threading.Timer(Tick, null, TickMilliseconds, TickMilliseconds);
            Invalidate();
        }

        /// <summary>Once this returns, the timer thread sends nothing more.</summary>
        public void StopPlayer()
        {
            lock (timerLock)
            {
                if (timer != null)
                    timer.Dispose();
                timer = null;
                IsPlaying = false;
                playedTime.Reset();
            }
        }

        public void PrepareToEnterConfig()
        {
            playedTime.Stop();
        }

        public void PrepareToExitConfig()
        {
            if (IsPlaying)
                playedTime.Start();
        }

        /// <summary>Pause and Play both pause a playing track and resume a paused one.</summary>
        public override void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (!IsPlaying || (keyArgs.Key != RemoteKey.Pause && keyArgs.Key != RemoteKey.Play))
                return;
            if (playedTime.IsRunning)
                playedTime.Stop();
            else
                playedTime.Start();
            keyArgs.Handled = true;
            Invalidate();
        }

        private void Tick(object state)
        {
            lock (timerLock)
            {
                if (!IsPlaying || ended)
                    return;
                if (playedTime.Elapsed >= player.Duration)
                {
                    ended = true;
                    OnRemoteKeyPressed(new RemoteKeyArgs(RemoteKey.Stop));
                }
                else if (IsHandleCreated)
                {
                    BeginInvoke((MethodInvoker)Invalidate);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.Black);
            if (!IsPlaying)
                return;
            Font font = new Font(FontFamily.GenericSansSerif, Math.Max(ClientSize.Height / 25, 8), GraphicsUnit.Pixel);
            TimeSpan played = playedTime.Elapsed;
            string time = string.Format("{0:h\\:mm\\:ss} / {1:h\\:mm\\:ss}", played, player.Duration);
            g.DrawString(title + "   " + time, font, Brushes.Gray, font.Height, font.Height);
            if (IsPaused)
            {
                StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString("Paused", font, Brushes.White, ClientRectangle, center);
            }
            if (player.SubTextRenderer != null)
                player.SubTextRenderer.Paint(g, ClientRectangle, played);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopPlayer();
            base.Dispose(disposing);
        }
    }
}
