/*
 * Drives the library's Windows Forms dialogs from tests by showing each one modally and acting on
 * it from a timer that fires inside the dialog's own message loop. ShowAndAct, Find and PressEnter
 * are internal so the licence tests reuse them for their login dialogs. Settings builds a panel
 * holding one control of each kind FormSettingsManager handles; the round-trip test saves one
 * panel's state and loads it into a changed copy. Controls are found by their designer names, so
 * renaming a control inside a dialog breaks these tests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MineRia.Dialogs;
using Xunit;

namespace MineRia.Tests
{
    public class DialogsTests
    {
        /// <summary>
        /// Shows the dialog modally and lets the user act on it once its message loop runs.
        /// </summary>
        internal static DialogResult ShowAndAct(Form dialog, Action user, IWin32Window owner = null)
        {
            // A Windows Forms timer ticks on the UI thread inside the modal loop that ShowDialog
            // runs, so the action can touch controls directly, which a thread-pool timer could
            // not.
            Timer timer = new Timer { Interval = 50 };
            // A dialog that the action leaves open is hidden two seconds later, so the test fails
            // on its result instead of hanging.
            bool acted = false;
            timer.Tick += (s, e) =>
            {
                // On the second tick the action has had two seconds; stopping the timer and hiding
                // the dialog ends its modal loop so ShowDialog returns.
                if (acted) { timer.Stop(); dialog.Hide(); return; }
                acted = true;
                // The first tick only flags that it ran, stretches the interval for the fallback
                // and then performs the action.
                timer.Interval = 2000;
                user();
            };
            // Starting on Shown, not before ShowDialog, makes the first tick arrive only once the
            // window exists and is visible.
            dialog.Shown += (s, e) => timer.Start();
            DialogResult result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            // If the action closed the dialog on the first tick the timer is still running;
            // disposing it keeps the fallback from firing afterwards.
            timer.Dispose();
            return result;
        }

        internal static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all nested controls; Single throws when the name is missing or used twice,
            // so a renamed control shows up as an exception instead of a wrong control.
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Hands Enter to the focused control as the message loop does before dispatching it.
        /// </summary>
        internal static void PressEnter(Control focused)
        {
            // 0x100 is the Win32 WM_KEYDOWN message code, with Enter as its key, addressed to the
            // control's window handle.
            Message key = Message.Create(focused.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
            // PreProcessMessage gives the form its chance to handle Enter, as for an accept
            // button, before any dispatch.
            focused.PreProcessMessage(ref key);
        }

        [Fact]
        public void CaptchaHandsBackTheTypedTextOnOkOrEnterOnly()
        {
            Bitmap picture = new Bitmap(100, 40);
            Captcha dialog = new Captcha(picture);
            // The dialog shows the very bitmap it was given, not a copy.
            Assert.Same(picture, Find<PictureBox>(dialog, "capchaPicture").Image);
            Assert.Equal(DialogResult.OK, ShowAndAct(dialog, () => { Find<TextBox>(dialog, "capchaText").Text = "x7Kp"; Find<Button>(dialog, "bOK").PerformClick(); }));
            Assert.Equal("x7Kp", dialog.CaptchaText);

            dialog = new Captcha(picture);
            // Enter in the text box closes with OK exactly like the OK button, and keeps the typed
            // text.
            Assert.Equal(DialogResult.OK, ShowAndAct(dialog, () => { Find<TextBox>(dialog, "capchaText").Text = "qq"; PressEnter(Find<TextBox>(dialog, "capchaText")); }));
            Assert.Equal("qq", dialog.CaptchaText);

            dialog = new Captcha(picture);
            Assert.Equal(DialogResult.Cancel, ShowAndAct(dialog, () => { Find<TextBox>(dialog, "capchaText").Text = "typed"; Find<Button>(dialog, "bCancel").PerformClick(); }));
            // Cancel discards the text: CaptchaText is empty although "typed" was entered.
            Assert.Equal("", dialog.CaptchaText);
        }

        static Panel Settings()
        {
            Panel root = new Panel();
            GroupBox group = new GroupBox { Name = "group" };
            root.Controls.Add(group);
            group.Controls.Add(new TextBox { Name = "user", Text = "abc" });
            root.Controls.Add(new CheckBox { Name = "remember", Checked = true });
            // One decimal place and a value of 2.5 check that a fractional value survives the text
            // form of the saved state.
            root.Controls.Add(new NumericUpDown { Name = "count", Maximum = 10, DecimalPlaces = 1, Value = 2.5m });
            ComboBox combo = new ComboBox { Name = "mode" };
            combo.Items.AddRange(new object[] { "a", "b", "c" });
            combo.SelectedIndex = 2;
            root.Controls.Add(combo);
            ListBox list = new ListBox { Name = "tags", SelectionMode = SelectionMode.MultiSimple };
            list.Items.AddRange(new object[] { "x", "y", "z", "w" });
            root.Controls.Add(list);
            // MultiSimple lets indices 0 and 3 be selected together, both checked after reloading.
            list.SelectedIndices.Add(0);
            list.SelectedIndices.Add(3);
            return root;
        }

        [Fact]
        public void FormStateRoundTripsThroughXml()
        {
            // SaveFormState returns the state as an XML string; LoadFormState applies such a
            // string to a root control.
            string state = FormSettingsManager.SaveFormState(Settings());

            Panel other = Settings();
            // Every saved value is changed first, so each assertion below can only pass if
            // LoadFormState restored it.
            Find<TextBox>(other, "user").Text = "";
            Find<CheckBox>(other, "remember").Checked = false;
            Find<NumericUpDown>(other, "count").Value = 0;
            Find<ComboBox>(other, "mode").SelectedIndex = 0;
            Find<ListBox>(other, "tags").SelectedIndices.Clear();
            FormSettingsManager.LoadFormState(other, state);

            Assert.Equal("abc", Find<TextBox>(other, "user").Text);
            Assert.True(Find<CheckBox>(other, "remember").Checked);
            Assert.Equal(2.5m, Find<NumericUpDown>(other, "count").Value);
            Assert.Equal(2, Find<ComboBox>(other, "mode").SelectedIndex);
            Assert.Equal(new[] { 0, 3 }, Find<ListBox>(other, "tags").SelectedIndices.Cast<int>().ToArray());
        }

        [Fact]
        public void FormStateKeepsValuesOfAnotherTypeOrOutOfRange()
        {
            Panel root = Settings();
            // Each entry mismatches its control: user is a TextBox but tagged CheckBox, 99 exceeds
            // count's Maximum of 10, 7 is past the three combo items, and "yes" is not a boolean.
            // All four keep their values and loading does not throw.
            FormSettingsManager.LoadFormState(root, "<controls>" +
                "<control name='user' type='CheckBox' value='True'/>" +
                "<control name='count' type='NumericUpDown' value='99'/>" +
                "<control name='mode' type='ComboBox' value='7'/>" +
                "<control name='remember' type='CheckBox' value='yes'/></controls>");

            Assert.Equal("abc", Find<TextBox>(root, "user").Text);
            Assert.Equal(2.5m, Find<NumericUpDown>(root, "count").Value);
            Assert.Equal(2, Find<ComboBox>(root, "mode").SelectedIndex);
            Assert.True(Find<CheckBox>(root, "remember").Checked);
        }

        [Fact]
        public void IndicatorShowsProgressAndCaptionAndCancelKeepsItOpen()
        {
            Indicator dialog = new Indicator();
            Label label = Find<Label>(dialog, "progressText");
            Assert.Equal("0% completed", label.Text);
            dialog.Progress = 42;
            Assert.Equal("42% completed", label.Text);
            // Progress is clamped to 0 through 100: 150 reads back as 100 and -5 as 0, and the
            // label follows the clamped value.
            dialog.Progress = 150;
            Assert.Equal(100, dialog.Progress);
            Assert.Equal("100% completed", label.Text);
            dialog.Progress = -5;
            Assert.Equal(0, dialog.Progress);
            dialog.SetText("Copying");
            Assert.Equal("Copying", dialog.Text);

            bool openAfterCancel = false;
            DialogResult result = ShowAndAct(dialog, () =>
            {
                Find<Button>(dialog, "bCancel").PerformClick();
                // DoEvents lets the click be processed before checking that the dialog stayed
                // visible with Cancelled set.
                Application.DoEvents();
                openAfterCancel = dialog.Visible && dialog.Cancelled;
                // CloseDialog ends the dialog with the given result, which ShowDialog then
                // returns.
                dialog.CloseDialog(DialogResult.Abort);
            });
            Assert.True(openAfterCancel);
            Assert.Equal(DialogResult.Abort, result);
            Assert.True(dialog.Cancelled);
        }

        [Fact]
        public void IndicatorCloseDialogEndsWithItsResult()
        {
            Indicator dialog = new Indicator();
            // CloseDialog is called from another thread, so it works off the UI thread; afterwards
            // Inited reads false.
            Assert.Equal(DialogResult.OK, ShowAndAct(dialog, () => new System.Threading.Thread(() => dialog.CloseDialog(DialogResult.OK)).Start()));
            Assert.False(dialog.Cancelled);
            Assert.False(dialog.Inited);
        }

        [Fact]
        public void LogDialogShowsTextOrRtfReadOnlyAndCopiesRtf()
        {
            LogDialog dialog = new LogDialog("line one\nline two", false);
            RichTextBox log = Find<RichTextBox>(dialog, "rtxtLog");
            Assert.True(log.ReadOnly);
            Assert.Equal("line one\nline two", log.Text);
            Assert.Equal(DialogResult.OK, ShowAndAct(dialog, () => { Find<Button>(dialog, "bCopy").PerformClick(); Find<Button>(dialog, "bClose").PerformClick(); }));
            // Copy puts the log on the clipboard in RTF, which still contains the plain text.
            Assert.Contains("line two", (string)Clipboard.GetData(DataFormats.Rtf));

            dialog = new LogDialog(@"{\rtf1\ansi {\b bold} text}", true);
            // With the flag set, the text is read as RTF, so the markup is dropped and "bold text"
            // remains; a trailing newline the box may add is trimmed.
            Assert.Equal("bold text", Find<RichTextBox>(dialog, "rtxtLog").Text.TrimEnd('\n'));
        }

        [Fact]
        public void RawHandleOwnsTheDialog()
        {
            Form owner = new Form();
            owner.Show();
            Form dialog = new Form();
            Form seenOwner = null;
            // Win32WindowHandle wraps the raw handle as an IWin32Window, and the dialog's Owner
            // resolves back to the same Form object.
            ShowAndAct(dialog, () => { seenOwner = dialog.Owner; dialog.Close(); }, new Win32WindowHandle(owner.Handle));
            owner.Close();
            Assert.Same(owner, seenOwner);
        }
    }
}
