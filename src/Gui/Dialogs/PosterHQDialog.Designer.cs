using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Fenrinix;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views;

namespace Fenrinix.Gui.Dialogs
{
	public class PosterHQDialog : Form
	{
	    #region Protected Controls

	    protected Label posterBox;
	    protected DataView posterView;
	    protected RadioButton materialOption1RadioButton;
	    protected RadioButton materialOption2RadioButton;
	    protected RadioButton materialOption3RadioButton;
        protected RadioButton sizePortraitRadioButton;
        protected RadioButton sizeLandscapeRadioButton;
        protected RadioButton sizeSquareRadioButton;
        protected RadioButton base5mmRadioButton;
        protected RadioButton base10mmRadioButton;
		
		#endregion // Protected Controls

        protected class PosterHQCell : DataViewSourceCell
        {
    		public PosterHQCell()
			{
			    this.item = null;
			}
			
			protected Paper item;
			
			public override Object Item
			{
			    get { return item; }
			    set { this.item = value as Paper; }
			}

			#region Properties

            public System.Drawing.Image Image
            {
                get { return Localized.Image["Modern.Template.Small"]; }
            }

            public string Size
            {
                get
                {
                    if (this.item != null) {
                        Length.Units units = Preferences.Current.MeasurementUnits;
                        string unitLabel = Localized.String[Length.GetAbbreviation(units) + ".Unit"];
                        int significant = Length.GetSignificantFraction(units);
                        
                        return String.Format("{0} x {1} {2}", Preferences.UI.ConvertLength((float)this.item.Width, units, significant), Preferences.UI.ConvertLength((float)this.item.Height, units, significant), unitLabel);
                    }
                    else
                        return null;
                }
            }

            public string Label
            {
                get
                {
                    if (this.item != null) {
                        string key = String.Format("{0}.Template", this.item.Code);
                        string name = Localized.String[key];
                        
                        if (name.Equals(key))
                            name = this.item.Code;
                        
                        return String.Format("{0}\n{1}", name, Size);
                    }
                    else
                        return null;
                }
            }

            public string ToolTip
            {
                get { return null; }
            }
            
            #endregion // Properties
        }
		
	    #region Constructors and Destructors

        public PosterHQDialog(String PosterFormat)
		{
			#region Instances
			Label canvasMaterialLabel = new Label();
		
		    Label instructions = new Label();
		    Label template = new Label();

		    Label sizeLabel = new Label();
		    
		    Label baseLabel = new Label();

			Button cancelButton = new System.Windows.Forms.Button();
			Button okButton = new System.Windows.Forms.Button();
			#endregion // Instances

            #region Layout

            #region instructions
            instructions.Location = new Point(12, 10);
            instructions.Size = new System.Drawing.Size(82, 23);
            instructions.TabStop = false;
            instructions.Text = Localized.String["PosterGuide.Info"];
            instructions.TextAlign = ContentAlignment.TopRight;

            template.Location = new System.Drawing.Point(100, 10);
            template.Size = new System.Drawing.Size(477, 90);
            template.TabIndex = 0;
            template.TabStop = false;
            template.Text = Localized.String["PosterHQ" + PosterFormat + ".Template"];
            template.BorderStyle = BorderStyle.Fixed3D;
            template.BackColor = System.Drawing.Color.White;
            #endregion // instructions

            #region Material
			canvasMaterialLabel.Location = new System.Drawing.Point(12, 12);
			canvasMaterialLabel.Size = new System.Drawing.Size(82, 23);
			canvasMaterialLabel.TabStop = false;
			canvasMaterialLabel.Text = Localized.String["MaterialTitle.Info"];
			canvasMaterialLabel.TextAlign = ContentAlignment.TopRight;

			this.materialOption1RadioButton = new RadioButton();
			this.materialOption1RadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.materialOption1RadioButton.Location = new System.Drawing.Point(110, 7);
			this.materialOption1RadioButton.Size = new System.Drawing.Size(154, 24);
			this.materialOption1RadioButton.TabIndex = 0;
			this.materialOption1RadioButton.TabStop = true;
			if (PosterFormat.Equals("canvas"))
			    this.materialOption1RadioButton.Text = Localized.String["MaterialMatte.Info"];
			else
    			this.materialOption1RadioButton.Text = Localized.String["MaterialLuster.Info"];
   			this.materialOption1RadioButton.UseVisualStyleBackColor = true;
           if (PosterFormat.Equals("canvas"))
               this.materialOption1RadioButton.Tag = "M";
           else
               this.materialOption1RadioButton.Tag = "L";
			this.materialOption1RadioButton.Checked = true;
			this.materialOption1RadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			this.materialOption2RadioButton = new RadioButton();
			this.materialOption2RadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.materialOption2RadioButton.Location = new System.Drawing.Point(265, 7);
			this.materialOption2RadioButton.Size = new System.Drawing.Size(154, 24);
			this.materialOption2RadioButton.TabIndex = 1;
			this.materialOption2RadioButton.TabStop = true;
			if (PosterFormat.Equals("canvas"))
			    this.materialOption2RadioButton.Text = Localized.String["MaterialSatin.Info"];
			else
			    this.materialOption2RadioButton.Text = Localized.String["MaterialGlossy.Info"];
			this.materialOption2RadioButton.UseVisualStyleBackColor = true;
           if (PosterFormat.Equals("canvas"))
			    this.materialOption2RadioButton.Tag = "S";
            else
			    this.materialOption2RadioButton.Tag = "G";
			this.materialOption2RadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			this.materialOption3RadioButton = new RadioButton();
			this.materialOption3RadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.materialOption3RadioButton.Location = new System.Drawing.Point(420, 7);
			this.materialOption3RadioButton.Size = new System.Drawing.Size(154, 24);
			this.materialOption3RadioButton.TabIndex = 2;
			this.materialOption3RadioButton.TabStop = true;
			this.materialOption3RadioButton.Text = Localized.String["MaterialMatte.Info"];
			this.materialOption3RadioButton.UseVisualStyleBackColor = true;
			this.materialOption3RadioButton.Tag = "M";
			this.materialOption3RadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			#endregion // Material

            #region Size
			sizeLabel.Location = new System.Drawing.Point(12, 12);
			sizeLabel.Size = new System.Drawing.Size(82, 23);
			sizeLabel.TabStop = false;
			sizeLabel.Text = Localized.String["SizeFormatTitle.Info"];
			sizeLabel.TextAlign = ContentAlignment.TopRight;

			this.sizeLandscapeRadioButton = new RadioButton();
			this.sizeLandscapeRadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.sizeLandscapeRadioButton.Location = new System.Drawing.Point(110, 7);
			this.sizeLandscapeRadioButton.Size = new System.Drawing.Size(154, 24);
			this.sizeLandscapeRadioButton.TabIndex = 3;
			this.sizeLandscapeRadioButton.TabStop = true;
			this.sizeLandscapeRadioButton.Text = Localized.String["SizeLandscape.Info"];
			this.sizeLandscapeRadioButton.UseVisualStyleBackColor = true;
			this.sizeLandscapeRadioButton.Checked = true;
			this.sizeLandscapeRadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			this.sizePortraitRadioButton = new RadioButton();
			this.sizePortraitRadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.sizePortraitRadioButton.Location = new System.Drawing.Point(265, 7);
			this.sizePortraitRadioButton.Size = new System.Drawing.Size(154, 24);
			this.sizePortraitRadioButton.TabIndex = 4;
			this.sizePortraitRadioButton.TabStop = true;
			this.sizePortraitRadioButton.Text = Localized.String["SizePortrait.Info"];
			this.sizePortraitRadioButton.UseVisualStyleBackColor = true;
			this.sizePortraitRadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			this.sizeSquareRadioButton = new RadioButton();
			this.sizeSquareRadioButton.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			this.sizeSquareRadioButton.Location = new System.Drawing.Point(420, 7);
			this.sizeSquareRadioButton.Size = new System.Drawing.Size(154, 24);
			this.sizeSquareRadioButton.TabIndex = 5;
			this.sizeSquareRadioButton.TabStop = true;
			this.sizeSquareRadioButton.Text = Localized.String["SizeSquare.Info"];
			this.sizeSquareRadioButton.UseVisualStyleBackColor = true;
			this.sizeSquareRadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			#endregion // Size

            #region Base
			baseLabel.Location = new System.Drawing.Point(12, 12);
			baseLabel.Size = new System.Drawing.Size(82, 23);
			baseLabel.TabStop = false;
			baseLabel.Text = Localized.String["BaseTitle.Info"];
			baseLabel.TextAlign = ContentAlignment.MiddleLeft;
			
            this.base5mmRadioButton = new RadioButton();
            this.base5mmRadioButton.Anchor = AnchorStyles.Left;
            this.base5mmRadioButton.Location = new System.Drawing.Point(12, 40);
            this.base5mmRadioButton.Size = new System.Drawing.Size(82, 24);
            this.base5mmRadioButton.TabIndex = 3;
            this.base5mmRadioButton.TabStop = true;
            this.base5mmRadioButton.Text = Localized.String["Base5mm.Info"];
            this.base5mmRadioButton.UseVisualStyleBackColor = true;
            this.base5mmRadioButton.Checked = true;
            this.base5mmRadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

            this.base10mmRadioButton = new RadioButton();
            this.base10mmRadioButton.Anchor = AnchorStyles.Left;
            this.base10mmRadioButton.Location = new System.Drawing.Point(12, 65);
            this.base10mmRadioButton.Size = new System.Drawing.Size(82, 24);
            this.base10mmRadioButton.TabIndex = 4;
            this.base10mmRadioButton.TabStop = true;
            this.base10mmRadioButton.Text = Localized.String["Base10mm.Info"];
            this.base10mmRadioButton.UseVisualStyleBackColor = true;
            this.base10mmRadioButton.CheckedChanged += new EventHandler(OnOptionsChanged);

			#endregion // Base

            #region Views

            this.posterView = new DataView();
            this.posterView.AllowEmptySelection = false;
            this.posterView.AllowSelection = true;
            this.posterView.AutoScroll = false;
            this.posterView.SelectedIndex = 0;
            this.posterView.DoubleBuffer = true;
            this.posterView.HasHorizontalScroller = false;
            this.posterView.HasVerticalScroller = true;
            this.posterView.Tag = PosterFormat;
            this.posterView.Location = new System.Drawing.Point(100, 179);
            this.posterView.RowHeight = 54;
            this.posterView.Size = new System.Drawing.Size(185, 226);
            this.posterView.Spacing = new System.Drawing.Size(2, 2);
            this.posterView.TabIndex = 2;
            this.posterView.TileSize = 128;
            this.posterView.SelectedIndexChanged += new EventHandler(OnPosterHQSelectedIndexChanged);

            this.posterView.Columns.Add(
                new DataViewColumn(
                    new DataViewColumn.Initializer(
                        delegate (DataViewColumn column) {
                            column.DataMember = "Image";
                            column.Width = 54;
                        }
                    )
                ),
                new DataViewColumn(
                    new DataViewColumn.Initializer(
                        delegate (DataViewColumn column) {
							column.DataMember = "Label";							
                            column.Width = 0;
                        }
                    )
                )
            );

            this.posterBox = new System.Windows.Forms.Label();
            this.posterBox.Location = new System.Drawing.Point(291, 179);
            this.posterBox.Size = new System.Drawing.Size(285, 226);
            this.posterBox.TabIndex = 3;
            this.posterBox.TabStop = false;
            this.posterBox.BorderStyle = BorderStyle.Fixed3D;
            this.posterBox.BackColor = System.Drawing.Color.White;

            OnOptionsChanged(this.materialOption1RadioButton, EventArgs.Empty);

            #endregion // Views

			#region Buttons

            cancelButton.Location = new System.Drawing.Point(420, 419);
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 5;
            cancelButton.Text = Localized.String["Cancel.Action"];
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new System.EventHandler(OnCancelButtonClicked);

            okButton.Location = new System.Drawing.Point(501, 419);
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Localized.String["OK.Action"];
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new System.EventHandler(OnOkButtonClicked);

            #endregion // Buttons

			#region Panels

			this.SuspendLayout();

   			Panel materialPanel = new Panel();
   			materialPanel.Controls.Add(canvasMaterialLabel);
			materialPanel.Controls.Add(this.materialOption1RadioButton);
			materialPanel.Controls.Add(this.materialOption2RadioButton);
			if (!PosterFormat.Equals("canvas"))
			    materialPanel.Controls.Add(this.materialOption3RadioButton);
			materialPanel.Location = new System.Drawing.Point(0, 100);
			materialPanel.Size = new System.Drawing.Size(596, 38);
			materialPanel.TabStop = false;
			
   			Panel sizePanel = new Panel();
   			sizePanel.Controls.Add(sizeLabel);
			sizePanel.Controls.Add(this.sizeLandscapeRadioButton);
			sizePanel.Controls.Add(this.sizePortraitRadioButton);
			sizePanel.Controls.Add(this.sizeSquareRadioButton);
			sizePanel.Location = new System.Drawing.Point(0, 138);
			sizePanel.Size = new System.Drawing.Size(596, 38);
			sizePanel.TabStop = false;
			
   			Panel basePanel = new Panel();
   			basePanel.Controls.Add(baseLabel);
            basePanel.Controls.Add(this.base5mmRadioButton);
            basePanel.Controls.Add(this.base10mmRadioButton);
			basePanel.Location = new System.Drawing.Point(0, 179);
			basePanel.Size = new System.Drawing.Size(90, 90);
			basePanel.TabStop = false;
			
			#endregion // Panels
			
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(596, 454);
            this.Controls.Add(this.posterBox);
            this.Controls.Add(this.posterView);
            this.Controls.Add(instructions);
            this.Controls.Add(template);
            this.Controls.Add(sizePanel);
            this.Controls.Add(materialPanel);
            if (PosterFormat.Equals("kapa"))
            this.Controls.Add(basePanel);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.CancelButton = cancelButton;
            this.AcceptButton = okButton;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Localized.String["PosterHQDialog.Title"];
            this.ResumeLayout(false);
			this.PerformLayout();
            #endregion // Layout
		}

		#endregion // Constructors and Destructors
				
		#region Event Handlers
		
		protected void OnOptionsChanged(Object sender, EventArgs e)
		{
			RadioButton button = (RadioButton)sender;
			if (button.Checked.Equals(false))
			    return;
			    
            List<Paper> papers = new List<Paper>();
            String  paperType = "";
            
            if (this.posterView.Tag.Equals("canvas"))
            {
            if (this.materialOption1RadioButton.Checked == true)
                paperType = this.materialOption1RadioButton.Tag.ToString();
                
            if (this.materialOption2RadioButton.Checked == true)
                paperType = this.materialOption2RadioButton.Tag.ToString();
            }
            else
            {
            if (this.materialOption1RadioButton.Checked == true)
                paperType = this.materialOption1RadioButton.Tag.ToString();
                
            if (this.materialOption2RadioButton.Checked == true)
                paperType = this.materialOption2RadioButton.Tag.ToString();
            }
            
            if (this.materialOption3RadioButton.Checked == true)
                paperType = this.materialOption3RadioButton.Tag.ToString();
            
            ArrayList PostersHQ = new ArrayList();
            switch ((string)this.posterView.Tag)
            {
                case "kapa" : {
                    if (base10mmRadioButton.Checked)
                        PostersHQ = Preferences.UI.PostersKapa10;
                    else
                        PostersHQ = Preferences.UI.PostersKapa5;
                    break;
                }
                case "canvas" : {
                    PostersHQ = Preferences.UI.PostersCanvas;
                    break;
                }
                default : {
                    PostersHQ = Preferences.UI.PostersPaper;
                    break;
                }
            }
            foreach (Duple<String, Paper> duple in PostersHQ)
            {
                if (duple.Value.Code.StartsWith(paperType))
                {
                    if (this.sizeLandscapeRadioButton.Checked && duple.Value.IsLandscape ||
                        this.sizePortraitRadioButton.Checked && duple.Value.IsPortrait ||
                        this.sizeSquareRadioButton.Checked && duple.Value.IsSquare)
                        papers.Add(duple.Value);
                }
            }

            this.posterView.SelectedIndexChanged -= new EventHandler(OnPosterHQSelectedIndexChanged);
            this.posterView.DataSource = new DataViewSource(papers.ToArray(), new PosterHQCell());
            this.posterView.Refresh();
            this.posterView.SelectedIndex = 0;
            InvalidatePreview();
            this.posterView.SelectedIndexChanged += new EventHandler(OnPosterHQSelectedIndexChanged);
		}
		
		public Document Document
		{
		  get
		  {
			Paper paper = this.posterView.SelectedDataItem as Paper;
			
    		PosterGenerator.Blank.Background = Preferences.Current.Backgrounds.DefaultBackground;

            switch ((string)this.posterView.Tag)
            {
                case "kapa" : {
                    if (base10mmRadioButton.Checked)
                        PosterGenerator.Blank.Style = DocumentStyle.PosterKapa10;
                    else
                        PosterGenerator.Blank.Style = DocumentStyle.PosterKapa5;
                    break;
                }
                case "canvas": {
                    PosterGenerator.Blank.Style = DocumentStyle.PosterCanvas;
                    break;
                }
                default: {
                    PosterGenerator.Blank.Style = DocumentStyle.PosterPaper;
                    break;
                }
            }
    		Document document = PosterGenerator.Blank.CreateDocument(Preferences.Current.Layouts);

			if (paper != null) {
    			document.UndoManager.Enabled = false;
    		    document.Paper = paper;
    			document.UndoManager.Enabled = true;
			}
			
			return document;
		  }
		}

		protected void OnPosterHQSelectedIndexChanged(Object sender, EventArgs e)
		{
		    this.InvalidatePreview();
		}
		
		protected void OnCancelButtonClicked(Object sender, EventArgs e)
		{
		    this.DialogResult = DialogResult.Cancel;
		    this.Close();
		}
		
		protected void OnOkButtonClicked(Object sender, EventArgs e)
		{
		    this.DialogResult = DialogResult.OK;
		    this.Close();
		}
		
		protected void InvalidatePreview()
		{
		    Paper paper = this.posterView.SelectedDataItem as Paper;
		    if (paper != null) {
    			String  paperType = "";
                
                if (this.posterView.Tag.Equals("canvas"))
                {
                if (this.materialOption1RadioButton.Checked == true)
                    paperType = this.materialOption1RadioButton.Tag.ToString();
                    
                if (this.materialOption2RadioButton.Checked == true)
                    paperType = this.materialOption2RadioButton.Tag.ToString();
                }
                else
                {
                if (this.materialOption1RadioButton.Checked == true)
                    paperType = this.materialOption1RadioButton.Tag.ToString();
                    
                if (this.materialOption2RadioButton.Checked == true)
                    paperType = this.materialOption2RadioButton.Tag.ToString();
                }
                
                if (this.materialOption3RadioButton.Checked == true)
                    paperType = this.materialOption3RadioButton.Tag.ToString();
		        this.posterBox.Text = Localized.String["PosterHQ" + this.posterView.Tag + paperType + ".Template"];
            }
		}		

		#endregion // Event Handlers
	}
}
