/*
 * Holds one macro entry's button and radio labels, with commands that pass clicks to the main view
 * model, and adds an integer rounding helper.
 */
using System;
using System.Windows.Input;

namespace EvKit
{
    public class MacroData
    {
        /// <summary>
        /// Created on the first read of MacroButtonCommand and reused after that; _radioCommand
        /// works the same way.
        /// </summary>
        ICommand _macroCommand;
        ICommand _radioCommand;

        public string MacroButtonContent { get; set; }
        public string RadioButtonContent { get; set; }
        public bool IsRadioChecked { get; set; }
        public string GroupName { get; set; }

        public string doc { get; set; }


        MainViewModel mvm = null;
        public MacroData(MainViewModel mainViewModel)
        {
            mvm = mainViewModel;

        }

        public ICommand MacroButtonCommand
        {
            get
            {
                return _macroCommand ??
                    (_macroCommand = new ActionCommand(() =>
                    {
                        // MacroButtonContent is read at click time, so a label changed after the
                        // command was created is the one that gets passed.
                        mvm.MacroButtonRadio_Click(this.MacroButtonContent, "button");
                    }));
            }
        }
        public ICommand RadioButtonCommand
        {
            get
            {
                return _radioCommand ??
                    (_radioCommand = new ActionCommand(() =>
                    {
                        mvm.MacroButtonRadio_Click(this.RadioButtonContent, "radio");
                    }));
            }
        }
    }

    public static class MathExtensions
    {
        public static int Round(this int i, int nearest)
        {
            // Requiring a multiple of 10 keeps the half step exact under integer division.
            if (nearest <= 0 || nearest % 10 != 0)
                throw new ArgumentOutOfRangeException("nearest", "Must round to a positive multiple of 10");

            // 5 * nearest / 10 is half of nearest, so 47 becomes (47 + 5) / 10 * 10 = 50 and 44
            // becomes 49 / 10 * 10 = 40.
            return (i + 5 * nearest / 10) / nearest * nearest;
        }
    }
}
