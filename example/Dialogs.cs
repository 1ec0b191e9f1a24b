/*
 * Drives a modal Windows Forms dialog through its visible labels: Open finds it, Run carries out
 * one line against all its nested controls, and Answer replays queued lines from a timer once a
 * dialog has stayed open a while.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// The player's commands while a Windows Forms dialog (the file browser) holds the game:
/// `type LABEL TEXT` fills the box beside that label, `click LABEL` presses that button.
/// </summary>
public static class Dialogs
{
    public static Form Open()
    {
        return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
    }

    public static void Run(Form dialog, string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1] : "";
        List<Control> controls = All(dialog).ToList();
        if (words[0] == "click")
        {
            // Mnemonic ampersands are dropped, so a button shown as &Open matches `click Open`.
            Button button = controls.OfType<Button>().First(b => b.Text.Replace("&", "") == rest);
            // BeginInvoke posts the click to the dialog's message loop, so Run returns before the
            // button's handler runs.
            dialog.BeginInvoke((Action)button.PerformClick);
        }
        else if (words[0] == "type")
        {
            // For label `File name:`, the line `type File name a.txt` puts a.txt in the nearest
            // control on the same row to the label's right.
            Label label = controls.OfType<Label>().First(l => rest.StartsWith(l.Text.TrimEnd(':') + " "));
            Control box = controls.Where(c => !(c is Label) && c.Top == label.Top && c.Left > label.Left).OrderBy(c => c.Left).First();
            box.Text = rest.Substring(label.Text.TrimEnd(':').Length + 1);
        }
        else if (words[0] != "wait")
        {
            throw new ArgumentException("A dialog is open: use type LABEL TEXT or click LABEL");
        }
    }

    // Answers the next dialog that opens with these commands, as the player would.
    public static void Answer(params string[] lines)
    {
        Queue<string> answers = new Queue<string>(lines);
        Timer timer = new Timer { Interval = 50 };
        int shown = 0;
        timer.Tick += (sender, e) =>
        {
            Form dialog = Open();
            // Counts consecutive 50 ms ticks with a dialog open and drops to 0 when none is; lines
            // go out only from the fourth such tick, then one per tick while it stays open.
            shown = dialog == null ? 0 : shown + 1;
            if (shown < 4)
            {
                return;
            }
            Run(dialog, answers.Dequeue());
            if (answers.Count == 0)
            {
                timer.Stop();
            }
        };
        timer.Start();
    }

    static IEnumerable<Control> All(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            yield return child;
            foreach (Control inner in All(child))
            {
                yield return inner;
            }
        }
    }
}
