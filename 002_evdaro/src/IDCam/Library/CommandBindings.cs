/*
 * Supplies the application's keyboard map on top of evdaro.Settings.CommandBindings. It provides a
 * fixed default list of key-to-meaning pairs, a list with one entry for each KeyboardMeanings
 * value except None, and lookups that turn the base class's untyped result back into a
 * KeyboardMeanings. Meanings travel as their enum name strings: the lists store ToString() of each
 * member, and GetTypedCommand parses the text back. Any result that is not a known member name
 * comes back as None.
 */
using evdaro.PropertyGrid;
using evdaro.Settings;
using System.Collections.Generic;
using System.Windows.Input;
using CommandBinding = evdaro.Settings.CommandBinding;

namespace IDCam.Library
{
    public class CommandBindings : evdaro.Settings.CommandBindings
    {
        /// <summary>
        /// The file name goes unchanged to the base Initialize; this class adds no fields of its
        /// own, so all its behaviour rests on that base setup.
        /// </summary>
        public CommandBindings(string filename)
        {
            Initialize(filename);
        }

        /// <summary>
        /// Several keys may share one meaning (Record has F8, Divide and Space), and one key can
        /// mean different things with and without Control: NumPad4 alone is LeftFrame but
        /// Control+NumPad4 is Zoom4, and Add alone is AddEvaluationMarker but Control+Add is
        /// ZoomIn. Checked across the list, no key-and-modifier pair appears twice; adding a
        /// duplicate would bind one pair to two meanings.
        /// </summary>
        override protected List<CommandBinding> GetDefaultBindings()
        {
            // Control+0 and Control+1 both map to ResetZoom, while Control+2 to Control+5 map to
            // Zoom2 to Zoom5. Each meaning is stored as its enum name, so renaming a
            // KeyboardMeanings member changes the stored text.
            return new List<CommandBinding>() {
                new CommandBinding(KeyboardMeanings.Help.ToString(), Key.F1),

                new CommandBinding(KeyboardMeanings.Record.ToString(), Key.F8),
                new CommandBinding(KeyboardMeanings.Record.ToString(), Key.Divide),
                new CommandBinding(KeyboardMeanings.Record.ToString(), Key.Space),
                
                new CommandBinding(KeyboardMeanings.StartRecord.ToString(), Key.F10),
                new CommandBinding(KeyboardMeanings.StopRecord.ToString(), Key.F11),
                new CommandBinding(KeyboardMeanings.ImpulseRecord.ToString(), Key.F7),

                new CommandBinding(KeyboardMeanings.ZoomIn.ToString(), ModifierKeys.Control, Key.Add),
                new CommandBinding(KeyboardMeanings.ZoomIn.ToString(), ModifierKeys.Control, Key.OemPlus),

                new CommandBinding(KeyboardMeanings.ZoomOut.ToString(), ModifierKeys.Control, Key.Subtract),
                new CommandBinding(KeyboardMeanings.ZoomOut.ToString(), ModifierKeys.Control, Key.OemMinus),

                new CommandBinding(KeyboardMeanings.ResetZoom.ToString(), ModifierKeys.Control, Key.D0),
                new CommandBinding(KeyboardMeanings.ResetZoom.ToString(), ModifierKeys.Control, Key.NumPad0),
                new CommandBinding(KeyboardMeanings.ResetZoom.ToString(), ModifierKeys.Control, Key.D1),
                new CommandBinding(KeyboardMeanings.ResetZoom.ToString(), ModifierKeys.Control, Key.NumPad1),

                new CommandBinding(KeyboardMeanings.Zoom2.ToString(), ModifierKeys.Control, Key.D2),
                new CommandBinding(KeyboardMeanings.Zoom2.ToString(), ModifierKeys.Control, Key.NumPad2),

                new CommandBinding(KeyboardMeanings.Zoom3.ToString(), ModifierKeys.Control, Key.D3),
                new CommandBinding(KeyboardMeanings.Zoom3.ToString(), ModifierKeys.Control, Key.NumPad3),

                new CommandBinding(KeyboardMeanings.Zoom4.ToString(), ModifierKeys.Control, Key.D4),
                new CommandBinding(KeyboardMeanings.Zoom4.ToString(), ModifierKeys.Control, Key.NumPad4),

                new CommandBinding(KeyboardMeanings.Zoom5.ToString(), ModifierKeys.Control, Key.D5),
                new CommandBinding(KeyboardMeanings.Zoom5.ToString(), ModifierKeys.Control, Key.NumPad5),

                new CommandBinding(KeyboardMeanings.ToggleAutomaticShowLastRecording.ToString(), Key.NumPad0),
                new CommandBinding(KeyboardMeanings.ToggleJumpToNextRecordingOnly.ToString(), Key.Decimal),

                new CommandBinding(KeyboardMeanings.GainFocus.ToString(), Key.F12),
                new CommandBinding(KeyboardMeanings.GainFocus.ToString(), Key.Multiply),
                
                new CommandBinding(KeyboardMeanings.GainFocus.ToString(), Key.Oem2),
                new CommandBinding(KeyboardMeanings.LeftFrame.ToString(), Key.Left),
                new CommandBinding(KeyboardMeanings.LeftFrame.ToString(), Key.G),
                new CommandBinding(KeyboardMeanings.LeftFrame.ToString(), Key.NumPad4),

                new CommandBinding(KeyboardMeanings.RightFrame.ToString(), Key.Right),
                new CommandBinding(KeyboardMeanings.RightFrame.ToString(), Key.J),
                new CommandBinding(KeyboardMeanings.RightFrame.ToString(), Key.NumPad6),

                new CommandBinding(KeyboardMeanings.LastFrame.ToString(), Key.H),
                new CommandBinding(KeyboardMeanings.LastFrame.ToString(), Key.NumPad5),

                new CommandBinding(KeyboardMeanings.LeftRecordMarker.ToString(), Key.Next),
                new CommandBinding(KeyboardMeanings.LeftRecordMarker.ToString(), Key.T),
                new CommandBinding(KeyboardMeanings.LeftRecordMarker.ToString(), Key.NumPad7),

                new CommandBinding(KeyboardMeanings.RightRecordMarker.ToString(), Key.Prior),
                new CommandBinding(KeyboardMeanings.RightRecordMarker.ToString(), Key.U),
                new CommandBinding(KeyboardMeanings.RightRecordMarker.ToString(), Key.NumPad9),
                
                new CommandBinding(KeyboardMeanings.LastRecordMarker.ToString(), Key.Z),
                new CommandBinding(KeyboardMeanings.LastRecordMarker.ToString(), Key.NumPad8),
                
                new CommandBinding(KeyboardMeanings.LeftEvaluationMarker.ToString(), Key.Down),
                new CommandBinding(KeyboardMeanings.LeftEvaluationMarker.ToString(), Key.B),
                new CommandBinding(KeyboardMeanings.LeftEvaluationMarker.ToString(), Key.NumPad1),

                new CommandBinding(KeyboardMeanings.RightEvaluationMarker.ToString(), Key.Up),
                new CommandBinding(KeyboardMeanings.RightEvaluationMarker.ToString(), Key.M),
                new CommandBinding(KeyboardMeanings.RightEvaluationMarker.ToString(), Key.NumPad3),

                new CommandBinding(KeyboardMeanings.LastEvaluationMarker.ToString(), Key.N),
                new CommandBinding(KeyboardMeanings.LastEvaluationMarker.ToString(), Key.NumPad2),

                new CommandBinding(KeyboardMeanings.AddEvaluationMarker.ToString(), Key.Add),
                new CommandBinding(KeyboardMeanings.AddEvaluationMarker.ToString(), Key.OemPlus),

                new CommandBinding(KeyboardMeanings.FadeOutPassings.ToString(), Key.Delete),

                new CommandBinding(KeyboardMeanings.ToggleAllowRecording.ToString(), Key.Pause),

                new CommandBinding(KeyboardMeanings.PlayPause.ToString(), Key.P),
            };
        }
        /// <summary>
        /// Builds the list of assignable commands by enumerating KeyboardMeanings at run time, one
        /// CommandBinding built from the meaning alone per value, so a new enum member appears here
        /// without editing this method.
        /// </summary>
        override protected List<CommandBinding> GetAllBindings()
        {
            List<CommandBinding> bindings = new List<CommandBinding>();

            foreach (KeyboardMeanings value in System.Enum.GetValues(typeof(KeyboardMeanings)))
            {
                // None is left out because GetTypedCommand uses it as the no-match result.
                if (value != KeyboardMeanings.None)
                    bindings.Add(new CommandBinding(value));
            }

            return bindings;
        }

        /// <summary>
        /// Overload for key events; the base returns an untyped binding value, which
        /// GetTypedCommand converts.
        /// </summary>
        internal KeyboardMeanings GetCommand(KeyEventArgs e)
        {
            object binding = base.GetCommand(e);
            return GetTypedCommand(binding);
        }

        /// <summary>
        /// Declared with new, so it hides the base GetCommand(Key): a caller holding the base type
        /// still gets the base method's object result, not a KeyboardMeanings.
        /// </summary>
        public new KeyboardMeanings GetCommand(Key key)
        {
            object binding = base.GetCommand(key);
            return GetTypedCommand(binding);
        }

        KeyboardMeanings GetTypedCommand(object binding)
        {
            // A null binding becomes an empty string, which TryParse rejects, so an unbound key
            // yields None.
            string value = binding?.ToString() ?? "";

            // This TryParse overload is case-sensitive and also accepts numeric text: "Help" gives
            // Help, "help" fails and gives None, and "3" gives whatever value 3 is, defined member
            // or not.
            if (System.Enum.TryParse<KeyboardMeanings>(value, out KeyboardMeanings result))
                return result;

            return KeyboardMeanings.None;
        }
    }


}
