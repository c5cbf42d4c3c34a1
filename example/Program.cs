/*
 * Simulates a plant where a departure generator starts a shuttle and a 50 ms scan timer drives it
 * up to the upper sensor and back. The two captured flags are the shared command state: the
 * Trigger handler sets them, and the scan reads them and switches them at the sensors.
 */
using System;
using System.Windows.Forms;

namespace lanteto.SimulationObjects.Example
{
    // Host di esempio: una navetta che parte a ogni evento del generatore, va fino al finecorsa superiore e torna
    static class Program
    {
        [STAThread]
        static void Main()
        {
            bool avanti = false;
            bool indietro = false;

            Form frmImpianto = new Form();
            frmImpianto.Text = "Impianto";
            frmImpianto.StartPosition = FormStartPosition.CenterScreen;
            TextBox txtLog = new TextBox();
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Dock = DockStyle.Fill;
            frmImpianto.Controls.Add(txtLog);

            frmShuttle Navetta = new frmShuttle();
            Navetta.Text = "Navetta";
            Navetta.ForwardSpeed = 30;
            Navetta.BackwardSpeed = 30;
            Navetta.DisplayUpdateTime = 100;
            Navetta.AssignLogControl = txtLog;
            Navetta.NotifyLimit += (s, e) => { }; // con un gestore di NotifyLimit la navetta scrive "fine corsa" nel log
            frmEventDistribution Partenze = new frmEventDistribution("Partenze", "Exponential", 3);
            Partenze.Trigger += (s, e) =>
            {
                // A departure that arrives while the shuttle is still moving is dropped, not
                // queued.
                if (!avanti & !indietro) avanti = true;
                Partenze.StartTimer();
            };

            Timer Scansione = new Timer();
            Scansione.Interval = 50;
            Scansione.Tick += (s, e) =>
            {
                // Commands are applied before the sensors are read, so a flag changed below takes
                // effect on the next tick, 50 ms later.
                Navetta.AdvanceStatus(avanti, indietro);
                if (avanti & Navetta.SupSensorValue)
                {
                    avanti = false;
                    indietro = true;
                }
                // With both flags cleared the shuttle is idle again, so the next departure can
                // start a new cycle.
                if (indietro & Navetta.InfSensorValue) indietro = false;
            };

            Navetta.Show();
            Partenze.Show();
            Partenze.Top = Navetta.Bottom;
            Scansione.Start();
            Partenze.StartTimer();
            Application.Run(frmImpianto);
        }
    }
}
