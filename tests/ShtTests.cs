/*
 * Tests frmShuttle the way a host uses it. Scan calls AdvanceStatus on every pump, like a cyclic
 * scan. The tests check default settings, movement proportional to elapsed time, sensor readings
 * and events, the out-of-field dialog, and the log lines. Rispondi answers the modal "Errore"
 * window from a timer, because the Position setter does not return while that window is open.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace lanteto.SimulationObjects.Tests
{
    public class ShtTests
    {
        // Scansione dell'host: chiama AdvanceStatus finché Done è vero, per Ms millisecondi al più
        static void Scan(frmShuttle Sht, bool Avanti, bool Indietro, int Ms, Func<bool> Done)
        {
            // AdvanceStatus runs before Done in each cycle, so the stop condition sees the state
            // just updated.
            EvgenTests.Pump(Ms, () => { Sht.AdvanceStatus(Avanti, Indietro); return Done(); });
        }

        // Preme il pulsante Risposta della finestra "Errore" appena compare
        static Timer Rispondi(DialogResult Risposta)
        {
            // A Windows Forms timer keeps ticking inside the modal window's own message loop,
            // which is why it can answer that window.
            Timer Clicca = new Timer();
            Clicca.Interval = 50;
            Clicca.Tick += (s, e) =>
            {
                foreach (Form Box in Application.OpenForms)
                    if (Box.Text == "Errore")
                        foreach (Control c in Box.Controls)
                            if (c is Button && c.Text.Replace("&", "") == Risposta.ToString())
                            {
                                // The timer is stopped before the click, so only one button is
                                // ever pressed.
                                Clicca.Stop();
                                ((Button)c).PerformClick();
                                return;
                            }
            };
            Clicca.Start();
            // Returned so the caller can dispose of it with a using block.
            return Clicca;
        }

        [Fact]
        public void WindowHasTheDefaultsAndShowsThePosition()
        {
            using (frmShuttle Sht = new frmShuttle())
            {
                Assert.Equal(100, Sht.Lenght);
                Assert.Equal(5, Sht.PosInfSensor);
                Assert.Equal(95, Sht.PosSupSensor);
                Assert.Equal("proximity", Sht.SensorType);
                Assert.Equal(0, Sht.Position);
                Assert.True(Sht.InfSensorValue);
                Sht.Show();
                // On the default length of 100, 50 percent gives a position of 50. The display is
                // expected as "50.00" with the current culture's decimal separator.
                Sht.IniPercentPos = 50;
                Sht.DisplayUpdateTime = 20;
                Control Display = Sht.Controls["txtValue"];
                EvgenTests.Pump(2000, () => Display.Text != "");
                Assert.Equal(50f.ToString("0.00"), Display.Text);
            }
        }

        [Fact]
        public void AdvanceStatusMovesAtTheSpeedForTheTimePassed()
        {
            using (frmShuttle Sht = new frmShuttle())
            {
                // With no speed variability the distance becomes predictable, and disabling error
                // notification keeps any dialog from blocking the scan.
                Sht.SpeedVariability = 0;
                Sht.ErrorNotification = false;
                Sht.IniPercentPos = 50;
                Sht.Show();
                Scan(Sht, false, false, 1500, () => false);
                Scan(Sht, true, false, 1000, () => false);
                // This call closes the forward interval so the last slice of time is counted. At
                // about 10 units per second for 1 s the shuttle goes from 50 to 60, and the range
                // allows ±1 for timing.
                Sht.AdvanceStatus(false, false);
                Assert.InRange(Sht.Position, 59, 61);
                Scan(Sht, false, false, 1000, () => false);
                Assert.InRange(Sht.Position, 59, 61);
                // One second backward at the same rate is expected to bring it back to about 50
                // percent.
                Scan(Sht, false, true, 1000, () => false);
                Sht.AdvanceStatus(false, false);
                Assert.InRange(Sht.PercentPosition, 49, 51);
            }
        }

        [Fact]
        public void SensorsRaiseLimitAndOut()
        {
            using (frmShuttle Sht = new frmShuttle())
            {
                int Limiti = 0, Fuori = 0;
                Sht.NotifyLimit += (s, e) => Limiti++;
                Sht.NotifyOut += (s, e) => Fuori++;
                Sht.ForwardSpeed = 50;
                Sht.BackwardSpeed = 50;
                Sht.ErrorNotification = false;
                Sht.Show();
                // Each arrival at a sensor must raise exactly one NotifyLimit: one at the upper
                // sensor, and a second after returning to the lower one.
                Scan(Sht, true, false, 5000, () => Sht.SupSensorValue);
                Assert.Equal(1, Limiti);
                Scan(Sht, false, true, 5000, () => Sht.InfSensorValue);
                Assert.Equal(2, Limiti);
                // Running forward past 110 must raise NotifyOut only once, even though many scans
                // happen beyond the field.
                Scan(Sht, true, false, 5000, () => Sht.Position > 110);
                Assert.Equal(1, Fuori);
            }
        }

        [Fact]
        public void LimitTimerBringsTheShuttleToTheSensor()
        {
            using (frmShuttle Sht = new frmShuttle())
            {
                int Limiti = 0;
                Sht.NotifyLimit += (s, e) => Limiti++;
                Sht.ForwardSpeed = 50;
                Sht.IniPercentPos = 50;
                Sht.Show();
                // AdvanceStatus is called just once and then messages are only pumped, yet the
                // shuttle is expected to stop at the upper sensor, between 95 and 97 percent,
                // raising one NotifyLimit.
                Sht.AdvanceStatus(true, false);
                EvgenTests.Pump(3000, () => Sht.SupSensorValue);
                Assert.Equal(1, Limiti);
                Assert.InRange(Sht.PercentPosition, 95, 97);
            }
        }

        /// <summary>
        /// For proximity sensors, a reading is true only at the sensor's own position. For level
        /// sensors, the lower reading is false at 5 percent and true above it, and the upper
        /// reading is true at 95 percent.
        /// </summary>
        [Theory]
        [InlineData("proximity", 5, true, false)]
        [InlineData("proximity", 50, false, false)]
        [InlineData("proximity", 95, false, true)]
        [InlineData("level", 5, false, false)]
        [InlineData("level", 50, true, false)]
        [InlineData("level", 95, true, true)]
        public void SensorValuesFollowTheSensorType(string Tipo, float Percento, bool Inf, bool Sup)
        {
            using (frmShuttle Sht = new frmShuttle())
            {
                Sht.SensorType = Tipo;
                Sht.IniPercentPos = Percento;
                Assert.Equal(Inf, Sht.InfSensorValue);
                Assert.Equal(Sup, Sht.SupSensorValue);
            }
        }

        /// <summary>
        /// Retry clamps the position into the field: 120 becomes 100 and −20 becomes 0. Abort keeps
        /// 120 and raises NotifyAbort once. Ignore keeps 120 and turns ErrorNotification off.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.Retry, 120, 100)]
        [InlineData(DialogResult.Retry, -20, 0)]
        [InlineData(DialogResult.Abort, 120, 120)]
        [InlineData(DialogResult.Ignore, 120, 120)]
        public void OutOfFieldAsksWhatToDo(DialogResult Risposta, float Fuori, float Atteso)
        {
            using (frmShuttle Sht = new frmShuttle())
            using (Timer Clicca = Rispondi(Risposta))
            {
                int Interruzioni = 0;
                Sht.NotifyAbort += (s, e) => Interruzioni++;
                Sht.Show();
                Sht.Position = Fuori;
                Assert.Equal(Atteso, Sht.Position);
                Assert.Equal(Risposta == DialogResult.Abort ? 1 : 0, Interruzioni);
                Assert.Equal(Risposta != DialogResult.Ignore, Sht.ErrorNotification);
            }
        }

        [Fact]
        public void EachMoveIsLogged()
        {
            using (frmShuttle Sht = new frmShuttle())
            using (TextBox Log = new TextBox())
            {
                Log.Multiline = true;
                Sht.Text = "Navetta";
                Sht.AssignLogControl = Log;
                Sht.NotifyLimit += (s, e) => { };
                Sht.NotifyOut += (s, e) => { };
                Sht.ForwardSpeed = 50;
                Sht.BackwardSpeed = 50;
                Sht.Show();
                Scan(Sht, true, false, 5000, () => Sht.SupSensorValue);
                Scan(Sht, false, true, 5000, () => Sht.InfSensorValue);
                // A stop command after a move is expected to log "Navetta fermo".
                Sht.AdvanceStatus(false, false);
                Sht.Position = 120;
                using (Rispondi(DialogResult.Ignore))
                    Assert.Equal(120, Sht.Position);
                // "Errori ignorati" comes before the out-of-field line. The final empty entry
                // follows from the log text ending with a line break.
                Assert.Equal(new string[] { "Navetta avanti", "Navetta fine corsa", "Navetta indietro", "Navetta fine corsa",
                    "Navetta fermo", "Errori ignorati", "Navetta ERRORE: fuori campo (120)", "" }, Log.Lines);
            }
        }
    }
}
