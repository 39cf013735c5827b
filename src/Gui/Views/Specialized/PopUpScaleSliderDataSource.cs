using System;

namespace Fenrinix.Gui.Views.Specialized {

    /// <summary>
    /// The value a PopUpScaleSlider edits, shared by the views that size their tiles by it. Value
    /// starts in the middle of the range and stays within it: (64, 192) starts at 128.
    /// </summary>
    public class PopUpScaleSliderDataSource {

        protected int minimum;
        protected int maximum;
        protected int value;

        public event EventHandler ValueChanged;

        public PopUpScaleSliderDataSource(int minimum, int maximum) {
            this.minimum = minimum;
            this.maximum = Math.Max(minimum, maximum);
            this.value = (this.minimum + this.maximum) / 2;
        }

        public int Minimum {
            get { return minimum; }
        }

        public int Maximum {
            get { return maximum; }
        }

        /// <summary>
        /// ValueChanged is raised with this source as sender, and only when the clamped value
        /// differs.
        /// </summary>
        public int Value {
            get { return value; }
            set {
                value = Math.Max(minimum, Math.Min(maximum, value));
                if (this.value != value) {
                    this.value = value;
                    if (ValueChanged != null) {
                        ValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
