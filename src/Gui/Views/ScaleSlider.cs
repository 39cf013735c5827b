namespace Fenrinix.Gui.Views {
    /// <summary>
    /// Slider for tile and photo sizes, 64 to 192 by default like PopUpScaleSlider's own source.
    /// Changing the range clamps Value into it, raising ValueChanged when Value moves.
    /// </summary>
    public class ScaleSlider : SliderView {

        public ScaleSlider() {
            minimum = 64;
            maximum = 192;
            current = 64;
        }

        /// <summary>
        /// A minimum above the maximum raises the maximum to it.
        /// </summary>
        public int Minimum {
            get { return minimum; }
            set {
                minimum = value;
                if(maximum < value) {
                    maximum = value;
                }
                Value = current;
                Invalidate();
            }
        }

        /// <summary>
        /// A maximum below the minimum lowers the minimum to it.
        /// </summary>
        public int Maximum {
            get { return maximum; }
            set {
                maximum = value;
                if(minimum > value) {
                    minimum = value;
                }
                Value = current;
                Invalidate();
            }
        }
    }
}
