/*
 * Tests frmEventDistribution through its public surface: the labels and statistics the window
 * shows for each distribution name, the range and mean of the values drawn by Durata, the Trigger
 * events between StartTimer and StopTimer, and edits to a parameter box. Pump is also used by the
 * shuttle tests to let WinForms timers fire without a running message loop.
 */
using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lanteto.SimulationObjects.Tests
{
    public class EvgenTests
    {
        // Pumps the window messages until Done is true or Ms milliseconds have passed
        internal static void Pump(int Ms, Func<bool> Done)
        {
            // The deadline is computed once, so Ms bounds the whole wait and not each iteration.
            int Fine = Environment.TickCount + Ms;
            // Done is checked before pumping, so the method returns at once when the condition
            // already holds.
            while (!Done() && Environment.TickCount < Fine)
            {
                // Windows Forms timers tick only when messages are dispatched, so without this
                // call no Trigger or display update would happen during the wait.
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The Uniform row expects a deviation of (4 − 2) / √12 ≈ 0.57735. The Exponential row
        /// expects the deviation to equal its mean of 2. The gauss row expects the name to be shown
        /// exactly as passed while DistributionType reads Gaussian.
        /// </summary>
        [Theory]
        [InlineData("Uniform", 2, 4, "Uniform", "Valore inf.", "Valore sup.", 3, 0.57735)]
        [InlineData("gauss", 5, 2, "Gaussian", "Valor medio", "Scarto tipo", 5, 2)]
        [InlineData("Exponential", 2, 0, "Exponential", "T.medio eventi", "Scarto tipo", 2, 2)]
        [InlineData("None", 0, 0, "No distribution", "", "", 0, 0)]
        public void WindowShowsTheDistribution(string Distribution, double P1, double P2, string Tipo, string Label1, string Label2, double Mean, double Deviation)
        {
            using (frmEventDistribution frm = new frmEventDistribution("Arrivi", Distribution, P1, P2))
            {
                frm.Show();
                Assert.Equal("Arrivi", frm.Text);
                Assert.NotNull(frm.Icon);
                Assert.Equal(Distribution, frm.Controls["lblDistribuzione"].Text);
                Assert.Equal(Label1, frm.Controls["lblValorMedio"].Text);
                Assert.Equal(Label2, frm.Controls["lblScarto"].Text);
                Assert.Equal(Tipo, frm.DistributionType);
                Assert.Equal(Mean, frm.Mean, 4);
                Assert.Equal(Deviation, frm.Deviation, 4);
            }
        }

        /// <summary>
        /// The Min and Max columns are the bounds every single draw must respect. For Gaussian 5, 2
        /// these are 5 ± 6 deviations, that is −7 to 17. The None row expects every draw to be
        /// exactly −1.
        /// </summary>
        [Theory]
        [InlineData("Uniform", 2, 4, 2, 4, 3)]
        [InlineData("Gaussian", 5, 2, -7, 17, 5)]
        [InlineData("Exponential", 2, 0, 0, double.MaxValue, 2)]
        [InlineData("None", 0, 0, -1, -1, -1)]
        public void DurataDrawsFromTheDistribution(string Distribution, double P1, double P2, double Min, double Max, double Mean)
        {
            using (frmEventDistribution frm = new frmEventDistribution("Arrivi", Distribution, P1, P2))
            {
                double Somma = 0;
                for (int i = 0; i < 10000; i++)
                {
                    double d = frm.Durata();
                    Assert.InRange(d, Min, Max);
                    Somma = Somma + d;
                }
                // Both values are rounded to one decimal before comparing, so the mean of 10000
                // draws must round to the expected value.
                Assert.Equal(Mean, Somma / 10000, 1);
            }
        }

        [Fact]
        public void StartTimerRaisesTriggerUntilStopTimer()
        {
            // A mean interval of 0.01 makes the first Trigger arrive well within the 3 s wait.
            using (frmEventDistribution frm = new frmEventDistribution("Arrivi", "Exponential", 0.01))
            {
                int Eventi = 0;
                frm.Trigger += (s, e) => Eventi++;
                frm.Show();
                frm.StartTimer();
                Pump(3000, () => Eventi > 0);
                Assert.True(Eventi > 0);
                frm.StopTimer();
                Eventi = 0;
                // Done never returns true here, so the full 200 ms is pumped, and any Trigger left
                // after StopTimer would be counted.
                Pump(200, () => false);
                Assert.Equal(0, Eventi);
            }
        }

        [Fact]
        public void TypingAParameterSetsTheDistribution()
        {
            using (frmEventDistribution frm = new frmEventDistribution("Arrivi", "Gaussian", 5, 2))
            {
                frm.Show();
                Control txt = frm.Controls["txtValorMedioDistribuzione"];
                // The new text must reach Mean at once, while Deviation keeps its value.
                txt.Text = "7";
                Assert.Equal(7, frm.Mean);
                Assert.Equal(2, frm.Deviation);
                // Text that is not a number is expected to be rejected, with the box reverting to
                // the last valid value.
                txt.Text = "sette";
                Assert.Equal("7", txt.Text);
                Assert.Equal(7, frm.Mean);
            }
        }
    }
}
