/*
 * Horizontally scrolling tile view whose tile size follows a PopUpScaleSlider data source.
 * Creating the slider copies the current value into TileSize and subscribes to ValueChanged, and
 * Dispose unsubscribes through the slider it finds in HorizontalWidget.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Fenrinix.Gui.Views.Specialized
{
	public class ToolDataView: DataView
	{
		public ToolDataView(PopUpScaleSliderDataSource dataSource): this(dataSource, null, false)
		{
		}

		public ToolDataView(PopUpScaleSliderDataSource dataSource, string customButton, bool customButtonEnabled)
		{
			this.AllowSelection = true;
			this.AutoScroll = false;
			this.DisplayMode = DataView.DisplayModes.Tile;
			this.LayoutMode = DataView.LayoutModes.Horizontal;
			this.DoubleBuffer = true;
			this.HasHorizontalScroller = true;
			this.HasVerticalScroller = false;

			if(dataSource != null)
			{
				this.HorizontalWidget = this.CreatePopUpScaleSlider(dataSource);
			}
		}

		public PopUpScaleSlider PopUpScaleSlider
		{
			get
			{
				// The slider is found either as the widget itself or as a direct child of a Panel
				// widget; anything else yields null.
				Control c = this.HorizontalWidget;

				if(c is Panel)
				{
					Panel p = c as Panel;

					foreach(Control o in p.Controls)
					{
						if(o is PopUpScaleSlider)
						{
							return((PopUpScaleSlider)o);
						}
					}
				}

				return(c as PopUpScaleSlider);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				PopUpScaleSlider slider = this.PopUpScaleSlider;

				// Without a slider, for example when the constructor got a null data source, there
				// is no subscription to remove.
				if(slider != null)
				{
					slider.DataSource.ValueChanged -= this.OnValueChanged;
				}
			}

			base.Dispose(disposing);
		}

		protected PopUpScaleSlider CreatePopUpScaleSlider(PopUpScaleSliderDataSource dataSource)
		{
			PopUpScaleSlider c = new PopUpScaleSlider(dataSource);

			this.TileSize = dataSource.Value;
			dataSource.ValueChanged += this.OnValueChanged;

			c.Size = new Size(16, 16);

			return(c);
		}

		protected void OnValueChanged(object sender, EventArgs e)
		{
			// Events from senders of any other type are ignored.
			PopUpScaleSliderDataSource slider = sender as PopUpScaleSliderDataSource;

			if(slider != null)
			{
				this.TileSize = slider.Value;
			}
		}
	}
}
