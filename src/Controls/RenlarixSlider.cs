using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Renlarix.LiquidPlayer.Controls
{
    /// <summary>
    /// A slider that tells a user's seek apart from a Value set in code: SeekingStart when the user
    /// presses it, Changed and then SeekingEnd when the user lets go. ProgressPercentage holds the
    /// download progress, 0 to 100.
    /// </summary>
    public class RenlarixSlider : Slider
    {
        public event EventHandler SeekingStart;

        public event EventHandler SeekingEnd;

        public event EventHandler Changed;

        public double ProgressPercentage { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            SeekingStart?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Changed?.Invoke(this, EventArgs.Empty);
            SeekingEnd?.Invoke(this, EventArgs.Empty);
        }
    }
}
