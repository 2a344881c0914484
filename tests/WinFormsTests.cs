/*
 * Exercises WinForms controls on a real UI thread. It covers the colour swatch's tooltip, copy and
 * paste menu, read-only right click and disabled drawing, the modal escape box's OK and Cancel
 * results, and the evaluation dialog's layout and the link it adds once shown. Private fields and
 * protected methods are reached by reflection, so renaming them or changing their parameter types
 * breaks these tests. Each test body runs on a fresh STA thread, and any failure is rethrown on
 * the test thread.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalsaRio;
using VentityGlobals;
using Xunit;

namespace VentityRuntime.Tests
{
    /// <summary>
    /// Drives the real controls on the X display that Xvfb gives.
    /// </summary>
    public class WinFormsTests
    {
        private static T Field<T>(object owner, string name)
        {
            // Looks only on the object's runtime type; a private field declared on a base class is
            // not found, and the GetValue call then throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static object Call(object owner, Type type, string name, params object[] args)
        {
            // Matches parameter types exactly against the arguments' runtime types, so the
            // declaring type must be passed, as Form is for ProcessDialogKey, and no argument may
            // be null.
            return type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null,
                args.Select(a => a.GetType()).ToArray(), null).Invoke(owner, args);
        }

        /// <summary>
        /// Runs the test body on its own STA thread, as a WinForms program would.
        /// </summary>
        private static void OnUiThread(Action body)
        {
            Exception failure = null;
            // Exceptions are caught inside the thread because an unhandled one there would end the
            // process instead of failing the test.
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
            });
            // The apartment state must be set before Start; WinForms controls, the clipboard and
            // modal dialogs need STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The join bounds a hung modal dialog; on timeout the assertion fails while the thread
            // is left running.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the UI thread did not finish");
            // Keeps the original exception and its stack as the inner exception.
            if (failure != null) throw new Exception("UI thread failed", failure);
        }

        /// <summary>
        /// Shows the escape box modally and, once it is up, types the text and presses the key.
        /// </summary>
        private static DialogResult Prompt(string typed, Keys key, ref string value)
        {
            // This timer ticks on the message loop that the modal dialog runs, so it can find the
            // box only while SDEscapeBox shows it. It stops itself before acting, which makes it
            // fire once per prompt.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var box = Application.OpenForms.OfType<EscapeBox>().FirstOrDefault(f => f.Visible);
                if (box == null) return;
                timer.Stop();
                // Single throws unless the box holds exactly one TextBox.
                box.Controls.OfType<TextBox>().Single().Text = typed;
                // ProcessDialogKey is protected on Form, so the key press is sent through
                // reflection.
                Call(box, typeof(Form), "ProcessDialogKey", key);
            };
            timer.Start();
            // Blocks until the dialog closes; the test expects value to take the typed text on
            // Cancel as well as on OK.
            return EscapeBox.SDEscapeBox("Rename", "New name:", ref value);
        }

        [Fact]
        public void ColorSwatchShowsCopiesAndPastesItsColour()
        {
            OnUiThread(() =>
            {
                using (var form = new Form())
                {
                    var source = new ColorSwatch { Size = new Size(50, 30) };
                    var target = new ColorSwatch { Size = new Size(50, 30), Top = 40 };
                    var readOnly = new ColorSwatch { Size = new Size(50, 30), Top = 80, ReadOnly = true };
                    form.Controls.AddRange(new Control[] { source, target, readOnly });
                    form.Show();
                    // One counter for ColorChanged on both the source and the target.
                    int changes = 0;
                    source.ColorChanged += (s, e) => changes++;
                    target.ColorChanged += (s, e) => changes++;

                    // Setting Color in code refreshes the tooltip with the RGB values and hex code
                    // but raises no ColorChanged.
                    source.Color = Color.FromArgb(255, 16, 32, 64);

                    Assert.Equal("R:16 G:32 B:64 (#102040)", Field<ToolTip>(source, "toolTips").GetToolTip(source));
                    Assert.Equal(0, changes);

                    // The source's first menu item copies and the target's second pastes; only the
                    // paste counts as a change.
                    Field<ContextMenuStrip>(source, "contextMenu").Items[0].PerformClick();
                    Field<ContextMenuStrip>(target, "contextMenu").Items[1].PerformClick();

                    Assert.Equal(source.Color.ToArgb(), target.Color.ToArgb());
                    Assert.Equal(1, changes);

                    // A right click at the swatch's centre opens the menu only when the swatch is
                    // not read-only, and the opened menu is closed again afterwards.
                    var rightClick = new MouseEventArgs(MouseButtons.Right, 1, 25, 15, 0);
                    Call(readOnly, typeof(Control), "OnMouseClick", rightClick);
                    Assert.False(Field<ContextMenuStrip>(readOnly, "contextMenu").Visible);
                    Call(target, typeof(Control), "OnMouseClick", rightClick);
                    Assert.True(Field<ContextMenuStrip>(target, "contextMenu").Visible);
                    Field<ContextMenuStrip>(target, "contextMenu").Close();

                    // Once disabled, the swatch paints its centre dark grey instead of its colour,
                    // checked at the same centre pixel.
                    target.Enabled = false;
                    using (var bitmap = new Bitmap(50, 30))
                    {
                        target.DrawToBitmap(bitmap, new Rectangle(0, 0, 50, 30));
                        Assert.Equal(Color.DarkGray.ToArgb(), bitmap.GetPixel(25, 15).ToArgb());
                    }
                }
            });
        }

        [Fact]
        public void EscapeBoxReturnsTheResultAndTheText()
        {
            OnUiThread(() =>
            {
                // Both prompts share value, so the second starts from the first one's text.
                string value = "old";
                Assert.Equal(DialogResult.OK, Prompt("new name", Keys.Enter, ref value));
                Assert.Equal("new name", value);

                Assert.Equal(DialogResult.Cancel, Prompt("abandoned", Keys.Escape, ref value));
                Assert.Equal("abandoned", value);
            });
        }

        [Fact]
        public void EvaluationDialogIsLaidOutAndAddsItsLinkOnLoad()
        {
            OnUiThread(() =>
            {
                using (var dialog = new VentityEvaluationDialog())
                {
                    var continueButton = Field<Button>(dialog, "continueButton");
                    // Layout is checked before showing: client size, the three buttons on one row,
                    // the continue button closing with OK, and an install button at least 10
                    // pixels wider than its text.
                    Assert.Equal(new Size(608, 214), dialog.ClientSize);
                    Assert.Equal(new Point(228, 162), continueButton.Location);
                    Assert.Equal(new Point(53, 162), Field<Button>(dialog, "installLicenseButton").Location);
                    Assert.Equal(new Point(403, 162), Field<Button>(dialog, "exitButton").Location);
                    Assert.Equal(DialogResult.OK, continueButton.DialogResult);
                    Assert.Contains("license is needed", Field<Label>(dialog, "messageLabel").Text);
                    Assert.Equal("Evaluation Reminder", dialog.Text);
                    var install = Field<Button>(dialog, "installLicenseButton");
                    Assert.True(install.Width >= TextRenderer.MeasureText(install.Text, install.Font).Width + 10);

                    // Showing the dialog is what adds the link label; the test expects it at index
                    // 0 of Controls, with six controls in all.
                    dialog.Show();

                    var link = dialog.Controls[0];
                    Assert.Equal("urlLabel", link.Name);
                    Assert.Equal("https://vendor.example/", link.Text);
                    Assert.Equal(new Point(187, 120), link.Location);
                    Assert.Equal(6, dialog.Controls.Count);
                }
            });
        }
    }
}
