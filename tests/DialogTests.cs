/*
 * Opens the TopMostMessageBox dialogs and the dialog manager in real windows and answers them from
 * a background thread, as a user would. Answer must be called before the blocking Show call. Its
 * thread polls the open forms for the title and, once it finds the window, runs the action on the
 * form's own UI thread through BeginInvoke. The tests then check the value each Show returns. The
 * class belongs to the Dialogs collection, so xUnit does not run it at the same time as other
 * classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Eu.Teltaza.MilleCommons.Beans;
using Eu.Teltaza.MilleCommons.Utility;
using Xunit;

namespace Mille.Tests
{
    /// <summary> The dialogs open in real windows (under Xvfb) and the test answers them as a user would </summary>
    [Collection("Dialogs")]
    public class DialogTests
    {
        /// <summary>
        /// Walks the whole control tree recursively, listing each control before its children, so
        /// ElementAt and First pick controls in that order.
        /// </summary>
        internal static IEnumerable<T> All<T>(Control control) where T : Control =>
            control.Controls.Cast<Control>().SelectMany(child => (child is T found ? new[] { found } : new T[0]).Concat(All<T>(child)));

        /// <summary> Waits for the window with that title and acts on it in its own thread </summary>
        internal static void Answer(string title, Action<Form> act)
        {
            new Thread(() =>
            {
                // Polls every 100 ms for up to 30 seconds. If no visible, created window with that
                // title appears, the thread just ends and the dialog stays open.
                for (var deadline = DateTime.Now.AddSeconds(30); DateTime.Now < deadline; Thread.Sleep(100))
                {
                    try
                    {
                        // The open-forms list can change while windows open or close on other
                        // threads; the InvalidOperationException from enumerating it is swallowed
                        // and the scan tries again.
                        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible && f.IsHandleCreated);
                        if (form != null)
                        {
                            // A short pause gives the dialog time to finish showing before the
                            // action runs.
                            Thread.Sleep(200);
                            form.BeginInvoke(new Action(() =>
                            {
                                // If the action fails, for example on a missing button, setting
                                // DialogResult to Abort closes the modal dialog, so the waiting
                                // Show returns instead of blocking.
                                try { act(form); }
                                catch (Exception) { form.DialogResult = DialogResult.Abort; }
                            }));
                            return;
                        }
                    }
                    catch (InvalidOperationException) { }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Clicks the first button with that exact caption anywhere in the form. First throws if
        /// there is none, and Answer turns that into Abort.
        /// </summary>
        internal static void Click(Form form, string buttonText) => All<Button>(form).First(b => b.Text == buttonText).PerformClick();

        [Fact]
        public void ShowWithButtons_ReturnsTheButtonClicked()
        {
            // Answer is started before Show because Show blocks until the dialog closes.
            Answer("Conferma", form => Click(form, "No"));
            Assert.Equal(DialogResult.No, TopMostMessageBox.Show("Stampare il promemoria?", "Conferma", MessageBoxButtons.YesNo));
        }

        [Fact]
        public void ShowWithCheckBox_ReturnsTheCheck()
        {
            Answer("Avviso", form => { All<CheckBox>(form).Single().Checked = true; Click(form, "Ok"); });
            var result = TopMostMessageBox.Show("Credenziali scadute", "Avviso", MessageBoxButtons.OK, "Non mostrare più", false, out bool isChecked);
            Assert.Equal(DialogResult.OK, result);
            Assert.True(isChecked);

            // two threads at once: each dialog gets its own answer
            Answer("Primo", form => Click(form, "Sì"));
            Answer("Secondo", form => Click(form, "No"));
            // Both dialogs are shown from separate tasks, and each Answer thread looks up its own
            // title, so the answers cannot get crossed.
            var first = System.Threading.Tasks.Task.Run(() => TopMostMessageBox.Show("Uno", "Primo", MessageBoxButtons.YesNo, "Ricorda", false, out bool _));
            var second = System.Threading.Tasks.Task.Run(() => TopMostMessageBox.Show("Due", "Secondo", MessageBoxButtons.YesNo, "Ricorda", false, out bool _));
            // Twenty seconds bound the wait, so an unanswered dialog fails the test instead of
            // hanging it.
            Assert.True(System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { first, second }, 20000));
            Assert.Equal(new[] { DialogResult.Yes, DialogResult.No }, new[] { first.Result, second.Result });
        }

        [Fact]
        public void ShowWithRadioItems_ReturnsTheItemChosen()
        {
            // ElementAt(1) checks the second radio button, so the returned index is 1.
            Answer("Scelta", form => { All<RadioButton>(form).ElementAt(1).Checked = true; Click(form, "Ok"); });
            TopMostMessageBox.Show("Come procedere?", "Scelta", new[] { "Uno", "Due", "Tre" }, new[] { false, true, false }, "Ricorda", true,
                out int selected, out bool isChecked, string.Empty, 400, true);
            Assert.Equal(1, selected);
            Assert.True(isChecked);

            // typing in the text box of an option chooses that option
            Answer("Motivo", form => { All<TextBox>(form).First().Text = "altro"; Click(form, "Ok"); });
            // The action fills only the first text box found, and the call is expected to report
            // item 1 together with the typed text.
            TopMostMessageBox.Show("Perché?", "Motivo", new[] { "Uno", "Due", "Tre" }, new[] { 0, 80, 80 }, out int item, out string typed);
            Assert.Equal(1, item);
            Assert.Equal("altro", typed);
        }

        [Fact]
        public void DialogManager_ReturnsTheActionOfTheOptionChosen()
        {
            string[] offered = null;
            Answer("Ricetta dematerializzata MEF", form =>
            {
                // The captions are captured inside the UI-thread action and compared after the
                // call returns, because the call blocks until the dialog closes.
                offered = All<RadioButton>(form).Select(r => r.Text).ToArray();
                All<RadioButton>(form).ElementAt(1).Checked = true;
                Click(form, "Ok");
            });
            // Choosing the second option, printing as red, makes the manager return Print_Red.
            Assert.Equal(DialogManagerActionType.Print_Red, MilleUtils.DialogManagerOnProcessPrescriptionResponse(
                AsyncQueueManagementChoiceType.Option_Connection_Error_Print_Red, "Il Servizio di Accoglienza non è al momento raggiungibile. L'impegnativa non è stata inviata.", null, "MEF", false));
            Assert.Equal(new[] { "Riprova l'invio", "Stampa come ricetta rossa", "Annulla la prescrizione" }, offered);

            // a non-SSN prescription is not offered as red
            Answer("Ricetta dematerializzata MEF", form => { offered = All<RadioButton>(form).Select(r => r.Text).ToArray(); Click(form, "Ok"); });
            // With the last flag true, only the cancel option is offered, and accepting it returns
            // Don_t_Send_Prescription.
            Assert.Equal(DialogManagerActionType.Don_t_Send_Prescription, MilleUtils.DialogManagerOnProcessPrescriptionResponse(
                AsyncQueueManagementChoiceType.Option_Rejection_Error_Force_To_Red, "Rifiutata", null, "MEF", true));
            Assert.Equal(new[] { "Annulla la prescrizione" }, offered);
        }
    }
}
