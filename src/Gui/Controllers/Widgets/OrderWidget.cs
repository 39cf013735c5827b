/*
 * Builds and drives the shopping-cart widget. It shows a list of ordered documents, or an
 * empty-cart panel, above a strip with the delivery address, delivery type, coupon code, order
 * total and order button. All state lives in the shared Preferences.Current.Order: user edits
 * write into it and call Invalidate. OnOrderInvalidated, wired to the order's Invalidated event
 * and also called directly, re-reads the order and product list and rewrites the controls with
 * their change handlers detached, so these programmatic updates never write back into the order.
 * Pressing the order button checks the custom place, the coupon and any unsaved documents, then
 * either runs an Uploader or packs the documents into an .orz file through a progress dialog that
 * calls OnOrderSaveInProgress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Controllers.Widgets
{
    /// <summary>
    /// Widget hosted by MainWindow for an OrderController. The fields below are the controls that
    /// the handlers read and rewrite; group boxes and labels that never change after construction
    /// stay local to the constructor.
    /// </summary>
    public class OrderWidget: MainWindow.Controller.Widget<OrderController>
    {
        #region Widget: View components

        /// <summary>
        /// Delivery type radios. Their CheckedChanged handler is attached only by the
        /// OrderDeliveryType setter, which detaches and reattaches it around each programmatic
        /// change.
        /// </summary>
        protected RadioButton deliveryTypePostalRadioButton;
        protected RadioButton deliveryTypeCarrierRadioButton;
        protected RadioButton deliveryTypeManualRadioButton;
        protected RadioButton deliveryTypeCustomRadioButton;
        /// <summary>
        /// Holds a placeholder string at index 0 followed by WebPlace items; OnPlacesChanged fills
        /// it, and index 0 means no custom place is chosen.
        /// </summary>
        protected ComboBox deliveryTypeCustomComboBox;
        /// <summary>
        /// Its text carries the express price and its Checked state comes from the computed order
        /// total; OnOrderInvalidated sets both.
        /// </summary>
        protected CheckBox expressOrderCheckBox;
        protected Label totalSumLabel;
        /// <summary>
        /// Holds the four groups under the header; OnOrderInvalidated disables it as a whole when
        /// the order counts no items.
        /// </summary>
        protected TableLayoutPanel detailsTableLayout;
        /// <summary>
        /// Holds either dataView or noDataPanel, swapped by OnOrderInvalidated according to the
        /// order's item count.
        /// </summary>
        protected Panel dataPanel;
        protected OrderDataView dataView;
        protected SmartBackgroundPanel noDataPanel;
        protected LinkLabel resumeOrderButton;
        /// <summary>
        /// Coupon input; each text change queries the web service through OnCouponTextBoxChanged
        /// and stores the result as order.Code.
        /// </summary>
        protected TextBox couponTextBox;
        /// <summary>
        /// Shows the valid or warning icon for the last coupon lookup, or nothing when no lookup
        /// was made or it threw.
        /// </summary>
        protected PictureBox couponPictureBox;
        /// <summary>
        /// The address fields mirror the order's Delivery* properties. Their TextChanged handlers,
        /// and the country combo's SelectedIndexChanged, are attached by OnOrderInvalidated and not
        /// in the constructor.
        /// </summary>
        protected TextView zipCodeTextBox;
        /// <summary>
        /// Lists Countries.List plus a leading entry with an empty value that stands for the
        /// country from the user account.
        /// </summary>
        protected ComboBox countryComboBox;
        protected TextView firstNameTextBox;
        protected TextView lastNameTextBox;
        protected TextView countyTextBox;
        protected TextView cityTextBox;
        protected TextView streetTextBox;
        protected TextView buildingTextBox;
        protected TextView apartmentTextBox;
        protected TextView commentsTextBox;

        #endregion
        public OrderWidget(OrderController controller)
            : base(controller)
        {
            #region Initialize components

            // Chooses the layout of the third column. When set, the delivery type and coupon
            // groups are stacked in a nested table; otherwise only the delivery type group is
            // placed there.
            const bool SwitchAddressForCouponValue
                = true;

            GroupBox addressGroupBox;
            GroupBox couponGroupBox;
            GroupBox deliveryTypeGroupBox;
            GroupBox orderGroupBox;

            // Copies Countries.List into a new ArrayList so the extra first entry can be inserted
            // without altering the shared list.
            ArrayList countryDataSource = new ArrayList(
                Countries.List
            );
            // Index 0 has an empty value, which CustomDeliveryCountry turns into null, meaning no
            // explicit delivery country.
            countryDataSource.Insert(0, new DictionaryEntry(
                Localized.String["CountryFromUserAccount.Action"], ""
            ));

            // Link shown inside the empty-cart panel; clicking it opens the resume dialog when
            // there are web uploads.
            resumeOrderButton = new LinkLabel();
            resumeOrderButton.Dock = DockStyle.Fill;
            resumeOrderButton.Font = new Font(resumeOrderButton.Font.FontFamily, 12f);
            resumeOrderButton.TextAlign = ContentAlignment.TopLeft;
            resumeOrderButton.BackColor = Color.Transparent;
            resumeOrderButton.TabStop = false;
            resumeOrderButton.Text = Localized.String["ResumeOrderDialog.Action"];
            resumeOrderButton.Padding = new Padding(8, 12, 8, 12);
            resumeOrderButton.LinkClicked += OnResumeOrderButtonClicked;

            // Shown in dataPanel instead of the item list whenever the order total counts no
            // items.
            noDataPanel = new SmartBackgroundPanel();
            noDataPanel.SuspendLayout();
            noDataPanel.BackColor = SystemColors.ControlLightLight;
            noDataPanel.BackgroundImage = Localized.Image["Background.Large"];
            noDataPanel.BackgroundImageLayout = ImageLayout.Stretch;
            noDataPanel.Text = Localized.String["ShoppingCartEmpty.Info"];
            noDataPanel.Font = new Font(
                resumeOrderButton.Font.FontFamily, 13f, FontStyle.Bold
            );
            noDataPanel.Dock = DockStyle.Fill;
            noDataPanel.Size = new Size(472, 279);
            noDataPanel.TabStop = false;
            noDataPanel.Controls.Add(resumeOrderButton);
            noDataPanel.ResumeLayout(false);

            // Item list. Its edit and preview events open the item's document through the
            // DocumentController.
            dataView = new OrderDataView();
            dataView.BorderStyle = BorderStyle.None;
            dataView.Dock = DockStyle.Fill;
            dataView.Location = new Point(0, 20);
            dataView.Size = new Size(472, 279);
            dataView.TabIndex = 1;
            dataView.BackgroundImage = Localized.Image["Background.Large"];
            dataView.BackgroundImageLayout = ImageLayout.Stretch;
            // The view is given the same Preferences.Current.Order instance that this widget edits
            // and refreshes from. OnProductsChanged later replaces Products.
            dataView.Order = Preferences.Current.Order;
            dataView.Products = Preferences.Current.Products;
            dataView.OrderItemEdit += OnOrderItemEdit;
            dataView.OrderItemPreview += OnOrderItemPreview;

            // Stays empty until the constructor's final call to OnOrderInvalidated puts one of the
            // two views into it.
            dataPanel = new Panel();
            dataPanel.Dock = DockStyle.Fill;
            dataPanel.Location = new Point(0, 20);
            dataPanel.Size = new Size(472, 279);
            dataPanel.TabIndex = 1;

            Label instructionsLabel = new Label();
            instructionsLabel.Location = new Point(6, 19);
            instructionsLabel.Size = new Size(118, 90);
            instructionsLabel.TabIndex = 3;
            instructionsLabel.Text = Localized.String["OfficeContacts.Info", true];

            // Opens the ordering help text in a rich-text dialog.
            Button infoButton = new Button();
            infoButton.Location = new Point(5, 176);
            infoButton.Size = new Size(60, 24);
            infoButton.TextAlign = ContentAlignment.MiddleCenter;
            infoButton.Text = Localized.String["Help.Action"];
            infoButton.Click += OnInfoButtonClicked;

            GroupBox instructionsGroupBox = new GroupBox();
            instructionsGroupBox.SuspendLayout();
            instructionsGroupBox.Controls.Add(instructionsLabel);
            instructionsGroupBox.Controls.Add(infoButton);
            instructionsGroupBox.Dock = DockStyle.Fill;
            instructionsGroupBox.Location = new Point(3, 6);
            instructionsGroupBox.Size = new Size(134, 150);
            instructionsGroupBox.TabIndex = 7;
            instructionsGroupBox.TabStop = false;
            instructionsGroupBox.Text = Localized.String["OfficeName.Info", true];
            instructionsGroupBox.ResumeLayout(false);

            // Address labels and fields are placed by fixed coordinates inside addressGroupBox,
            // two per row. Tab indices run first name, last name, street, building, apartment,
            // county, city, country, zip code, comments.
            Label label1 = new Label();
            label1.Location = new Point(6, 14);
            label1.Size = new Size(60, 23);
            label1.TabIndex = 1;
            label1.Text = Localized.String["FirstName.Info"];
            label1.TextAlign = ContentAlignment.MiddleRight;

            firstNameTextBox = new TextView();
            firstNameTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            firstNameTextBox.Location = new Point(72, 16);
            firstNameTextBox.Size = new Size(103, 20);
            firstNameTextBox.TabIndex = 2;
            firstNameTextBox.Text = "";

            Label label2 = new Label();
            label2.Location = new Point(175, 14);
            label2.Size = new Size(100, 23);
            label2.TabIndex = 3;
            label2.Text = Localized.String["LastName.Info"];
            label2.TextAlign = ContentAlignment.MiddleRight;

            lastNameTextBox = new TextView();
            lastNameTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            lastNameTextBox.Location = new Point(281, 16);
            lastNameTextBox.Size = new Size(85, 16);
            lastNameTextBox.TabIndex = 4;
            lastNameTextBox.Text = "";

            Label label5 = new Label();
            label5.Location = new Point(6, 92);
            label5.Size = new Size(60, 23);
            label5.TabIndex = 15;
            label5.Text = Localized.String["Country.Info"];
            label5.TextAlign = ContentAlignment.MiddleRight;

            // The drop-down list style restricts the choice to entries of the data source.
            countryComboBox = new ComboBox();
            countryComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            countryComboBox.FormattingEnabled = true;
            countryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            countryComboBox.Location = new Point(72, 94);
            countryComboBox.Size = new Size(103, 21);
            countryComboBox.TabIndex = 16;
            // A combo box with a DataSource fills its items only once it has a binding context.
            // Giving it its own lets OnOrderInvalidated select a country before the widget sits on
            // a form.
            countryComboBox.BindingContext = new BindingContext();
            countryComboBox.DataSource = countryDataSource;
            // DictionaryEntry exposes Key and Value properties: Key is displayed, and Value is
            // what SelectedValue returns and the order stores as DeliveryCountry.
            countryComboBox.DisplayMember = "Key";
            countryComboBox.ValueMember = "Value";

            Label label8 = new Label();
            label8.Location = new Point(175, 92);
            label8.Size = new Size(100, 23);
            label8.TabIndex = 17;
            label8.Text = Localized.String["ZipCode.Info"];
            label8.TextAlign = ContentAlignment.MiddleRight;

            zipCodeTextBox = new TextView();
            zipCodeTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            zipCodeTextBox.Location = new Point(281, 94);
            zipCodeTextBox.Size = new Size(85, 38);
            zipCodeTextBox.TabIndex = 18;
            zipCodeTextBox.Text = "";

            Label label6 = new Label();
            label6.Location = new Point(6, 66);
            label6.Size = new Size(60, 23);
            label6.TabIndex = 11;
            label6.Text = Localized.String["County.Info"];
            label6.TextAlign = ContentAlignment.MiddleRight;

            countyTextBox = new TextView();
            countyTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            countyTextBox.Location = new Point(72, 68);
            countyTextBox.Size = new Size(103, 20);
            countyTextBox.TabIndex = 12;
            countyTextBox.Text = "";

            Label label7 = new Label();
            label7.Location = new Point(175, 66);
            label7.Size = new Size(100, 23);
            label7.TabIndex = 13;
            label7.Text = Localized.String["City.Info"];
            label7.TextAlign = ContentAlignment.MiddleRight;

            cityTextBox = new TextView();
            cityTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            cityTextBox.Location = new Point(281, 68);
            cityTextBox.Size = new Size(85, 20);
            cityTextBox.TabIndex = 14;
            cityTextBox.Text = "";

            Label label3 = new Label();
            label3.Location = new Point(6, 40);
            label3.Size = new Size(60, 23);
            label3.TabIndex = 5;
            label3.Text = Localized.String["Street.Info"];
            label3.TextAlign = ContentAlignment.MiddleRight;

            streetTextBox = new TextView();
            streetTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            streetTextBox.Location = new Point(72, 42);
            streetTextBox.Size = new Size(103, 20);
            streetTextBox.TabIndex = 6;
            streetTextBox.Text = "";

            Label label4 = new Label();
            label4.Location = new Point(175, 40);
            label4.Size = new Size(100, 23);
            label4.TabIndex = 7;
            label4.Text = Localized.String["BuildingAndApartment.Info"];
            label4.TextAlign = ContentAlignment.MiddleRight;

            buildingTextBox = new TextView();
            buildingTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            buildingTextBox.Location = new Point(281, 42);
            buildingTextBox.Size = new Size(40, 20);
            buildingTextBox.TabIndex = 8;
            buildingTextBox.Text = "";

            // Separator label drawn between the building and apartment fields.
            Label label10 = new Label();
            label10.Location = new Point(321, 40);
            label10.Size = new Size(15, 23);
            label10.TabIndex = 9;
            label10.Text = "/";
            label10.TextAlign = ContentAlignment.MiddleRight;

            apartmentTextBox = new TextView();
            apartmentTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            apartmentTextBox.Location = new Point(336, 42);
            apartmentTextBox.Size = new Size(30, 20);
            apartmentTextBox.TabIndex = 10;
            apartmentTextBox.Text = "";

            Label label9 = new Label();
            label9.Location = new Point(6, 121);
            label9.Size = new Size(60, 38);
            label9.TabIndex = 19;
            label9.Text = Localized.String["Comments.Info"];
            label9.TextAlign = ContentAlignment.TopRight;

            commentsTextBox = new TextView();
            commentsTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            commentsTextBox.Location = new Point(72, 120);
            commentsTextBox.Size = new Size(295, 76);
            commentsTextBox.Multiline = true;
            commentsTextBox.TabIndex = 20;
            commentsTextBox.Text = "";

            addressGroupBox = new GroupBox();
            addressGroupBox.SuspendLayout();
            addressGroupBox.Controls.Add(label1);
            addressGroupBox.Controls.Add(firstNameTextBox);
            addressGroupBox.Controls.Add(label2);
            addressGroupBox.Controls.Add(lastNameTextBox);
            addressGroupBox.Controls.Add(label5);
            addressGroupBox.Controls.Add(countryComboBox);
            addressGroupBox.Controls.Add(label8);
            addressGroupBox.Controls.Add(zipCodeTextBox);
            addressGroupBox.Controls.Add(label6);
            addressGroupBox.Controls.Add(countyTextBox);
            addressGroupBox.Controls.Add(label7);
            addressGroupBox.Controls.Add(cityTextBox);
            addressGroupBox.Controls.Add(label3);
            addressGroupBox.Controls.Add(streetTextBox);
            addressGroupBox.Controls.Add(label4);
            addressGroupBox.Controls.Add(buildingTextBox);
            addressGroupBox.Controls.Add(label10);
            addressGroupBox.Controls.Add(apartmentTextBox);
            addressGroupBox.Controls.Add(label9);
            addressGroupBox.Controls.Add(commentsTextBox);
            addressGroupBox.Dock = DockStyle.Fill;
            addressGroupBox.Location = new Point(330, 6);
            addressGroupBox.Size = new Size(166, 143);
            addressGroupBox.TabIndex = 8;
            addressGroupBox.TabStop = false;
            addressGroupBox.Text = Localized.String["OrderDeliveryAddress.Info"];
            addressGroupBox.ResumeLayout(false);

            // Every text change runs OnCouponTextBoxChanged. Code that clears the box
            // programmatically detaches that handler first, as the upload path in
            // OnOrderButtonClicked does.
            couponTextBox = new TextBox();
            couponTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            couponTextBox.Location = new Point(6, 24);
            couponTextBox.Size = new Size(128, 24);
            couponTextBox.TextChanged += OnCouponTextBoxChanged;

            // Starts with no image; OnCouponTextBoxChanged sets the valid or warning icon.
            couponPictureBox = new PictureBox();
            couponPictureBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            couponPictureBox.Location = new Point(140, 26);
            couponPictureBox.Size = new Size(16, 16);
            couponPictureBox.Image = null;

            Label couponText = new Label();
            couponText.Location = new Point(160, 24);
            couponText.Size = new Size(180, 32);
            couponText.Text = Localized.String["CouponCode.Info"];
            couponText.TextAlign = ContentAlignment.TopLeft;

            couponGroupBox = new GroupBox();
            couponGroupBox.SuspendLayout();
            couponGroupBox.Controls.Add(couponTextBox);
            couponGroupBox.Controls.Add(couponPictureBox);
            couponGroupBox.Controls.Add(couponText);
            couponGroupBox.Dock = DockStyle.Fill;
            couponGroupBox.Size = new Size(166, 60);
            couponGroupBox.Text = Localized.String["CouponCode.Label"];
            couponGroupBox.ResumeLayout(false);

            MainWindow.SetToolTip(addressGroupBox,
                Localized.String["DeliveryAddress.Hint", true]
            );

            // Postal starts checked, but the constructor's final refresh calls the
            // OrderDeliveryType setter, which applies the delivery type stored in the order.
            deliveryTypePostalRadioButton = new RadioButton();
            deliveryTypePostalRadioButton.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            deliveryTypePostalRadioButton.Location = new Point(6, 15);
            deliveryTypePostalRadioButton.Size = new Size(154, 24);
            deliveryTypePostalRadioButton.TabIndex = 0;
            deliveryTypePostalRadioButton.TabStop = true;
            deliveryTypePostalRadioButton.Text = Localized.String["PostalDelivery.Info"];
            deliveryTypePostalRadioButton.UseVisualStyleBackColor = true;
            deliveryTypePostalRadioButton.Checked = true;

            deliveryTypeCarrierRadioButton = new RadioButton();
            deliveryTypeCarrierRadioButton.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            deliveryTypeCarrierRadioButton.Location = new Point(6, 35);
            deliveryTypeCarrierRadioButton.Size = new Size(154, 24);
            deliveryTypeCarrierRadioButton.TabIndex = 1;
            deliveryTypeCarrierRadioButton.TabStop = true;
            deliveryTypeCarrierRadioButton.Text = Localized.String["CarrierDelivery.Info"];
            deliveryTypeCarrierRadioButton.UseVisualStyleBackColor = true;

            deliveryTypeManualRadioButton = new RadioButton();
            deliveryTypeManualRadioButton.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            deliveryTypeManualRadioButton.Location = new Point(6, 55);
            deliveryTypeManualRadioButton.Size = new Size(154, 24);
            deliveryTypeManualRadioButton.TabIndex = 2;
            deliveryTypeManualRadioButton.TabStop = true;
            deliveryTypeManualRadioButton.Text = Localized.String["NoneDelivery.Info"];
            deliveryTypeManualRadioButton.UseVisualStyleBackColor = true;

            // Enabled only when OnPlacesChanged finds at least one place. Ordering with this type
            // requires a place from the combo box below.
            deliveryTypeCustomRadioButton = new RadioButton();
            deliveryTypeCustomRadioButton.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            deliveryTypeCustomRadioButton.Location = new Point(6, 75);
            deliveryTypeCustomRadioButton.Size = new Size(154, 24);
            deliveryTypeCustomRadioButton.TabIndex = 1;
            deliveryTypeCustomRadioButton.TabStop = true;
            deliveryTypeCustomRadioButton.Text = Localized.String["CustomDelivery.Info"];
            deliveryTypeCustomRadioButton.UseVisualStyleBackColor = true;

            // Filled right away by OnPlacesChanged, so it already lists places when the first
            // refresh looks up the order's CustomCode.
            deliveryTypeCustomComboBox = new ComboBox();
            deliveryTypeCustomComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            deliveryTypeCustomComboBox.Location = new Point(26, 105);
            deliveryTypeCustomComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            deliveryTypeCustomComboBox.Size = new Size(129, 24);
            deliveryTypeCustomComboBox.TabIndex = 1;
            deliveryTypeCustomComboBox.TabStop = true;
            OnPlacesChanged(Preferences.Current);

            deliveryTypeGroupBox = new GroupBox();
            deliveryTypeGroupBox.SuspendLayout();
            deliveryTypeGroupBox.Controls.Add(deliveryTypeManualRadioButton);
            deliveryTypeGroupBox.Controls.Add(deliveryTypeCarrierRadioButton);
            deliveryTypeGroupBox.Controls.Add(deliveryTypePostalRadioButton);
            deliveryTypeGroupBox.Controls.Add(deliveryTypeCustomRadioButton);
            deliveryTypeGroupBox.Controls.Add(deliveryTypeCustomComboBox);
            deliveryTypeGroupBox.Dock = DockStyle.Fill;
            deliveryTypeGroupBox.Location = new Point(143, 6);
            deliveryTypeGroupBox.Size = new Size(165, 150);
            deliveryTypeGroupBox.TabIndex = 9;
            deliveryTypeGroupBox.TabStop = false;
            deliveryTypeGroupBox.Text = Localized.String["OrderDeliveryType.Info"];
            deliveryTypeGroupBox.ResumeLayout(false);

            MainWindow.SetToolTip(deliveryTypePostalRadioButton,
                Localized.String["OrderDeliveryType.Hint"]
            );
            MainWindow.SetToolTip(deliveryTypeCarrierRadioButton,
                Localized.String["OrderDeliveryType.Hint"]
            );
            MainWindow.SetToolTip(deliveryTypeManualRadioButton,
                Localized.String["OrderDeliveryType.Hint"]
            );
            MainWindow.SetToolTip(deliveryTypeCustomRadioButton,
                Localized.String["OrderDeliveryType.Hint"]
            );
            MainWindow.SetToolTip(deliveryTypeGroupBox,
                Localized.String["OrderDeliveryType.Hint"]
            );
            MainWindow.SetToolTip(couponTextBox,
                Localized.String["Coupon.Hint"]
            );
            MainWindow.SetToolTip(couponGroupBox,
                Localized.String["Coupon.Hint"]
            );

            // Shows the formatted order total, or zero in the product currency when the cart is
            // empty.
            totalSumLabel = new Label();
            totalSumLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            totalSumLabel.BackColor = SystemColors.ControlLightLight;
            totalSumLabel.BorderStyle = BorderStyle.Fixed3D;
            totalSumLabel.Font = new Font(
                totalSumLabel.Font.FontFamily,
                Preferences.ImportantSize, FontStyle.Bold
            );
            totalSumLabel.Location = new Point(6, 60);
            totalSumLabel.Size = new Size(123, 90);
            totalSumLabel.TabIndex = 2;
            totalSumLabel.Text = "";
            totalSumLabel.TextAlign = ContentAlignment.MiddleCenter;

            // Runs the ordering checks and the transfer in OnOrderButtonClicked.
            ButtonView sendButton = new ButtonView();
            sendButton.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            sendButton.BackgroundImage = Localized.Image["Button.Medium"];
            sendButton.Location = new Point(6, 155);
            sendButton.Size = new Size(123, 42);
            sendButton.TabIndex = 1;
            sendButton.Text = Localized.String["Order.Action"];
            sendButton.UseVisualStyleBackColor = false;
            sendButton.ForeColor = Preferences.ImportantColor;
            sendButton.Click += OnOrderButtonClicked;
            sendButton.Font = new Font(
                sendButton.Font.FontFamily,
                Preferences.ImportantSize, FontStyle.Bold
            );

            // Text is left empty here; OnOrderInvalidated fills it with the express price from the
            // product list.
            expressOrderCheckBox = new CheckBox();
            expressOrderCheckBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            expressOrderCheckBox.Location = new Point(6, 25);
            expressOrderCheckBox.Size = new Size(123, 24);
            expressOrderCheckBox.TabIndex = 0;
            expressOrderCheckBox.Text = "";
            expressOrderCheckBox.UseVisualStyleBackColor = true;
            expressOrderCheckBox.CheckedChanged += OnExpressOrderButtonCheckedChanged;

            MainWindow.SetToolTip(expressOrderCheckBox,
                Localized.String["ExpressOrder.Hint"]
            );

            orderGroupBox = new GroupBox();
            orderGroupBox.SuspendLayout();
            orderGroupBox.Controls.Add(totalSumLabel);
            orderGroupBox.Controls.Add(sendButton);
            orderGroupBox.Controls.Add(expressOrderCheckBox);
            orderGroupBox.Dock = DockStyle.Fill;
            orderGroupBox.Location = new Point(502, 6);
            orderGroupBox.Size = new Size(135, 150);
            orderGroupBox.TabIndex = 10;
            orderGroupBox.TabStop = false;
            orderGroupBox.Text = Localized.String["Order.Label"];
            orderGroupBox.ResumeLayout(false);

            HeaderView headerView1 = new HeaderView();
            headerView1.Dock = DockStyle.Top;
            headerView1.Location = new Point(0, 0);
            headerView1.Size = new Size(472, 20);
            headerView1.TabStop = false;
            headerView1.Text = Localized.String["Order.Info"];

            // Four columns: fixed 140-pixel columns at both ends for instructions and the order
            // group, and the remaining width split 52 to 48. At the 640-pixel design width that
            // leaves 360 pixels, about 187 for the address and 173 for delivery and coupon.
            detailsTableLayout = new TableLayoutPanel();
            detailsTableLayout.SuspendLayout();
            detailsTableLayout.ColumnCount = 4;
            detailsTableLayout.ColumnStyles.Add(new ColumnStyle(
                SizeType.Absolute, 140f
            ));
            detailsTableLayout.ColumnStyles.Add(new ColumnStyle(
                SizeType.Percent, 52f
            ));
            detailsTableLayout.ColumnStyles.Add(new ColumnStyle(
                SizeType.Percent, 48f
            ));
            detailsTableLayout.ColumnStyles.Add(new ColumnStyle(
                SizeType.Absolute, 140f
            ));
            detailsTableLayout.Controls.Add(instructionsGroupBox, 0, 0);
            detailsTableLayout.Controls.Add(addressGroupBox, 1, 0);
            // Replaces the single delivery group in column 2 with a one-column table that holds
            // delivery type above coupon.
            if (SwitchAddressForCouponValue) {
                TableLayoutPanel deliveryTypeAndCouponTableLayout =
                    new TableLayoutPanel();

                deliveryTypeAndCouponTableLayout.SuspendLayout();
                deliveryTypeAndCouponTableLayout.ColumnCount = 1;
                deliveryTypeAndCouponTableLayout.ColumnStyles.Add(new ColumnStyle(
                    SizeType.Percent, 100f
                ));
                deliveryTypeAndCouponTableLayout.Dock = DockStyle.Fill;
                deliveryTypeAndCouponTableLayout.RowCount = 2;
                // The delivery type group gets a fixed 144-pixel row and the coupon group 60
                // pixels below it.
                deliveryTypeAndCouponTableLayout.RowStyles.Add(new RowStyle(
                    SizeType.Absolute, 144f
                ));
                deliveryTypeAndCouponTableLayout.RowStyles.Add(new RowStyle(
                    SizeType.Absolute, 60f
                ));
                deliveryTypeAndCouponTableLayout.Controls.Add(deliveryTypeGroupBox, 0, 0);
                deliveryTypeAndCouponTableLayout.Controls.Add(couponGroupBox, 0, 1);
                // An empty margin keeps the nested table flush with its cell instead of adding a
                // second margin inside the outer table.
                deliveryTypeAndCouponTableLayout.Margin = Padding.Empty;
                deliveryTypeAndCouponTableLayout.ResumeLayout(false);
                detailsTableLayout.Controls.Add(deliveryTypeAndCouponTableLayout, 2, 0);
            }
            else {
                detailsTableLayout.Controls.Add(deliveryTypeGroupBox, 2, 0);
            }
            detailsTableLayout.Controls.Add(orderGroupBox, 3, 0);
            detailsTableLayout.Dock = DockStyle.Fill;
            detailsTableLayout.Location = new Point(0, 140);
            detailsTableLayout.Padding = new Padding(0, 3, 0, 0);
            detailsTableLayout.RowCount = 1;
            detailsTableLayout.RowStyles.Add(new RowStyle(
                SizeType.Percent, 100f
            ));
            detailsTableLayout.RowStyles.Add(new RowStyle(
                SizeType.Absolute, 20f
            ));
            detailsTableLayout.RowStyles.Add(new RowStyle(
                SizeType.Absolute, 20f
            ));
            detailsTableLayout.RowStyles.Add(new RowStyle(
                SizeType.Absolute, 20f
            ));
            detailsTableLayout.Size = new Size(640, 162);
            detailsTableLayout.TabIndex = 11;
            detailsTableLayout.ResumeLayout(false);

            // Bottom strip. Docking is applied from the last-added control back, so the header,
            // added after the table, takes the top and the table fills the rest.
            Panel controlPanel1 = new Panel();
            controlPanel1.SuspendLayout();
            controlPanel1.Controls.Add(detailsTableLayout);
            controlPanel1.Controls.Add(headerView1);
            controlPanel1.Dock = DockStyle.Bottom;
            controlPanel1.Location = new Point(0, 140);
            controlPanel1.Size = new Size(472, 235);
            controlPanel1.TabIndex = 2;
            controlPanel1.ResumeLayout(false);

            // By the same docking rule, controlPanel1, added last, docks to the bottom first and
            // dataPanel fills the remaining space above it.
            SuspendLayout();
            Controls.Add(dataPanel);
            Controls.Add(controlPanel1);
            Size = new Size(472, 299);
            Text = Localized.String["ShoppingCart.Info"];
            ResumeLayout(false);

            #endregion

            // Keeps the widget in step with product, unit and order changes made elsewhere. The
            // product handler also rebuilds the place list before refreshing.
            Preferences.Current.ProductsChanged +=
                OnProductsChanged;

            Preferences.Current.MeasurementUnitsChanged +=
                OnMeasurementUnitsChanged;

            Preferences.Current.Order.Invalidated +=
                OnOrderInvalidated;

            // First refresh: picks the view for the current item count, applies the delivery type,
            // country and address from the order, and attaches the field handlers that the refresh
            // manages.
            OnOrderInvalidated(Preferences.Current.Order,
                null
            );
        }
        /// <summary>
        /// Reads the selected country code. The literal "ee" is kept only when reading
        /// SelectedValue throws, for example when the value is not a string; that exception is
        /// logged. A null or empty code, such as the account-country entry at index 0, yields null.
        /// </summary>
        protected string CustomDeliveryCountry
        {
            get
            {
                string customDeliveryCountryCode = "ee";

                try {
                    customDeliveryCountryCode = (string)countryComboBox.SelectedValue;
                }
                catch (Exception e) {
                    Log.Error(e);
                }
                return
                    ( !String.IsNullOrEmpty(customDeliveryCountryCode) ?
                          customDeliveryCountryCode :
                          null
                    );
            }
        }
        /// <summary>
        /// Maps the four radio buttons to an OrderDeliveryType. The getter checks Manual, Carrier
        /// and then Custom and falls back to Postal, so it yields Postal even when no button is
        /// checked. The setter is how OnOrderInvalidated pushes the order's type into the UI.
        /// </summary>
        protected OrderDeliveryType OrderDeliveryType
        {
            get
            {
                return
                    ( deliveryTypeManualRadioButton.Checked ?
                          OrderDeliveryType.None    :
                      deliveryTypeCarrierRadioButton.Checked ?
                          OrderDeliveryType.Carrier :
                      deliveryTypeCustomRadioButton.Checked ?
                          OrderDeliveryType.Custom  :
                          OrderDeliveryType.Postal
                    );
            }
            set
            {
                // Detached so the Checked changes below do not run OnDeliveryTypeCheckedChanged
                // and write back into the order. The handler is reattached at the end, which is
                // also its first attachment, since the constructor never adds it.
                deliveryTypeManualRadioButton.CheckedChanged -= OnDeliveryTypeCheckedChanged;
                deliveryTypeCarrierRadioButton.CheckedChanged -= OnDeliveryTypeCheckedChanged;
                deliveryTypePostalRadioButton.CheckedChanged -= OnDeliveryTypeCheckedChanged;
                deliveryTypeCustomRadioButton.CheckedChanged -= OnDeliveryTypeCheckedChanged;

                // Exactly one button is checked, and the place combo is enabled only for Custom. A
                // value matching none of the cases leaves the buttons unchanged but still
                // reattaches the handler.
                switch (value)
                {
                    case OrderDeliveryType.Postal:
                        deliveryTypeManualRadioButton.Checked = false;
                        deliveryTypeCarrierRadioButton.Checked = false;
                        deliveryTypePostalRadioButton.Checked = true;
                        deliveryTypeCustomRadioButton.Checked = false;
                        deliveryTypeCustomComboBox.Enabled = false;
                        break;

                    case OrderDeliveryType.Carrier:
                        deliveryTypeManualRadioButton.Checked = false;
                        deliveryTypeCarrierRadioButton.Checked = true;
                        deliveryTypePostalRadioButton.Checked = false;
                        deliveryTypeCustomRadioButton.Checked = false;
                        deliveryTypeCustomComboBox.Enabled = false;
                        break;

                    case OrderDeliveryType.None:
                        deliveryTypeManualRadioButton.Checked = true;
                        deliveryTypeCarrierRadioButton.Checked = false;
                        deliveryTypePostalRadioButton.Checked = false;
                        deliveryTypeCustomRadioButton.Checked = false;
                        deliveryTypeCustomComboBox.Enabled = false;
                        break;

                    case OrderDeliveryType.Custom:
                        deliveryTypeManualRadioButton.Checked = false;
                        deliveryTypeCarrierRadioButton.Checked = false;
                        deliveryTypePostalRadioButton.Checked = false;
                        deliveryTypeCustomRadioButton.Checked = true;
                        deliveryTypeCustomComboBox.Enabled = true;
                        break;
                }

                deliveryTypeCustomRadioButton.CheckedChanged += OnDeliveryTypeCheckedChanged;
                deliveryTypeManualRadioButton.CheckedChanged += OnDeliveryTypeCheckedChanged;
                deliveryTypeCarrierRadioButton.CheckedChanged += OnDeliveryTypeCheckedChanged;
                deliveryTypePostalRadioButton.CheckedChanged += OnDeliveryTypeCheckedChanged;
            }
        }
        /// <summary>
        /// Runs when the user picks a country. The account-country entry (null) disables the
        /// address fields. Manual delivery stays allowed only for null or the code "ee"; for any
        /// other code the order's delivery type is forced to Postal. For example, choosing a
        /// country whose code is not "ee" while Manual is selected switches the order to Postal.
        /// </summary>
        protected void OnCountrySelectedIndexChanged(object sender, EventArgs e)
        {
            string customDeliveryCountry = CustomDeliveryCountry;
            bool customDeliveryCountryEnabled = (customDeliveryCountry != null);
            bool customDeliveryManualEnabled = (
                customDeliveryCountry == null ||
                customDeliveryCountry == "ee"
            );

            // OnOrderInvalidated may replace these Enabled values: it enables the fields only for
            // Postal or Carrier delivery with a country set.
            firstNameTextBox .Enabled = customDeliveryCountryEnabled;
            lastNameTextBox  .Enabled = customDeliveryCountryEnabled;
            zipCodeTextBox   .Enabled = customDeliveryCountryEnabled;
            countyTextBox    .Enabled = customDeliveryCountryEnabled;
            cityTextBox      .Enabled = customDeliveryCountryEnabled;
            streetTextBox    .Enabled = customDeliveryCountryEnabled;
            buildingTextBox  .Enabled = customDeliveryCountryEnabled;
            apartmentTextBox .Enabled = customDeliveryCountryEnabled;
            commentsTextBox  .Enabled = customDeliveryCountryEnabled;

            deliveryTypeManualRadioButton.Enabled = customDeliveryManualEnabled;

            if (!customDeliveryManualEnabled)
            {
                Preferences.Current.Order.DeliveryType =
                    OrderDeliveryType.Postal;
            }
            // Null is stored when the account-country entry is chosen.
            Preferences.Current.Order.DeliveryCountry =
                customDeliveryCountry;
            Preferences.Current.Order.Invalidate();

            MainWindow.Current.SelectedController =
                MainWindow.Current.GetController(typeof(UpdateController));
        }
        /// <summary>
        /// Each address handler copies one field into the matching Delivery* property of the shared
        /// order and invalidates it, so a refresh follows every keystroke. The refresh rewrites the
        /// boxes with these handlers detached, so the copy does not loop.
        /// </summary>
        protected void OnFirstNameTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryFirstName =
                firstNameTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnLastNameTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryLastName =
                lastNameTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnZipCodeTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryZipCode =
                zipCodeTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnCountyTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryCounty =
                countyTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnCityTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryCity =
                cityTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnStreetTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryStreet =
                streetTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnBuildingTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryBuilding =
                buildingTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        protected void OnApartmentTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryApartment =
                apartmentTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        /// <summary>
        /// The comments box is multiline, so the whole text, line breaks included, goes into
        /// DeliveryComments.
        /// </summary>
        protected void OnCommentsTextChanged(object sender, EventArgs e)
        {
            Preferences.Current.Order.DeliveryComments =
                commentsTextBox.Text;

            Preferences.Current.Order.Invalidate();
        }
        /// <summary>
        /// A null WebUploads means there is nothing to resume, and the link does nothing. After the
        /// modal dialog closes, the cart is refreshed only if WebUploads is still non-null.
        /// </summary>
        protected void OnResumeOrderButtonClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string[] webUploads = Preferences.Current.WebUploads;

            if (webUploads != null) {
                using (ResumeOrderDialog dialog = new ResumeOrderDialog(webUploads)) {
                    dialog.ShowDialog();
                }
                if (Preferences.Current.WebUploads != null) {
                    OnOrderInvalidated(Preferences.Current.Order, null);
                }
            }
        }
        /// <summary>
        /// Loads the RTF help as a byte array. Any failure, including a missing resource or one
        /// that is not a byte array, is swallowed and no dialog appears. The dialog is shown
        /// modeless.
        /// </summary>
        protected void OnInfoButtonClicked(object sender, EventArgs e)
        {
            MemoryStream messageStream = null;

            try {
                messageStream = new MemoryStream((byte[])Localized.Object[
                    "HelpDialog.Order.Message.rtf", true
                ]);
            }
            catch (Exception) {
            }
            if (messageStream != null) {
                new RichTextDialog(
                    Localized.String["HelpDialog.Order.Title"],
                    messageStream
                ).Show();
            }
        }
        /// <summary>
        /// Runs the checks for placing an order in a fixed sequence, and each failure returns
        /// early. A Custom delivery needs a chosen place, a non-blank coupon needs a Valid
        /// order.Code, and an unsaved open document that is part of the order must be saved or
        /// knowingly skipped. After that, the order's transfer type picks upload or save-to-file;
        /// any other transfer type does nothing.
        /// </summary>
        protected void OnOrderButtonClicked(object sender, EventArgs e)
        {
            DocumentController documentController =
                Controller.Window.GetController(typeof(DocumentController)) as
                    DocumentController;

            Order order = Preferences.Current.Order;

            if (order.DeliveryType == OrderDeliveryType.Custom &&
                order.CustomCode == null)
            {
                AlertDialog.Show(
                    Localized.String["ChooseDeliveryLocationDialog.Message"],
                    Localized.String["ChooseDeliveryLocationDialog.Title"],
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }
            // Coupon text of one to three characters never gets a code, because
            // OnCouponTextBoxChanged looks up only longer text; "AB", for example, always stops
            // here. Blank or whitespace-only text skips the check.
            if (couponTextBox.Text.Trim().Length > 0) {
                if (order.Code == null || order.Code.Status != WebCodeStatus.Valid)
                {
                    AlertDialog.Show(
                        Localized.String["InvalidCodeDialog.Message"],
                        Localized.String["InvalidCodeDialog.Title"],
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning
                    );
                    return;
                }
            }
            // Only the document currently held by the DocumentController is checked, and only if
            // it is dirty and its location equals an order item's location.
            if (documentController != null)
            {
                Document selectedDocument = documentController.Document;
                if (selectedDocument != null && selectedDocument.IsDirty)
                {
                    foreach (Order.DataItem orderDocumentItem in order)
                    {
                        if (String.Equals(
                            orderDocumentItem.Attributes.Location,
                            selectedDocument.Location))
                        {
                            DialogResult saveResult = AlertDialog.Show(
                                Localized.String["ConfirmOrderWithUnsavedDocumentDialog.Message"],
                                Localized.String["ConfirmOrderWithUnsavedDocumentDialog.Title"],
                                MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Warning
                            );
                            // No orders the file as it is on disk. Yes saves first, clears the
                            // undo history and continues only if saving succeeds. Cancel, a failed
                            // save or any other result aborts the order.
                            switch (saveResult)
                            {
                                case DialogResult.No:
                                    break;

                                case DialogResult.Yes:
                                    if (new SaveDocumentDialog(selectedDocument).Run()) {
                                        selectedDocument.ClearUndo();
                                        break;
                                    }
                                    goto default;

                                case DialogResult.Cancel:
                                default:
                                    return;
                            }
                            // Leaves the item loop after the first match, so the question is asked
                            // at most once.
                            break;
                        }
                    }
                }
            }
            switch (order.TransferType)
            {
                case OrderTransferType.FtpUpload:
                {
                    // Phone is read as a flag on the stored credentials; it is needed only when
                    // the order carries a carrier or custom delivery cost, and only on this upload
                    // path.
                    WebCredential customer = Preferences.Current.SCredentials;

                    if ((order.HasCarrierCost || order.HasCustomCost) &&
                        !customer.Phone)
                    {
                        DialogResult updateUserResult = AlertDialog.Show(
                            Localized.String["OrderWithoutPhoneDialog.Message"],
                            Localized.String["OrderWithoutPhoneDialog.Title"],
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning
                        );
                        // OK opens the user editor and continues only if the phone is set
                        // afterwards; Cancel, or still no phone, aborts.
                        switch (updateUserResult)
                        {
                            case DialogResult.OK:
                                UserEditorDialog.Run(customer);
                                if (customer != null && customer.Phone) {
                                    break;
                                }
                                goto default;

                            case DialogResult.Cancel:
                            default:
                                return;
                        }
                    }
                    // After the uploader runs, the coupon box is cleared with its handler
                    // detached, so clearing it neither resets order.Code nor queries the service.
                    // Then the cart is refreshed.
                    Uploader uploader = new Uploader();
                    uploader.Run();
                    couponTextBox.TextChanged -= OnCouponTextBoxChanged;
                    couponTextBox.Text = "";
                    couponTextBox.TextChanged += OnCouponTextBoxChanged;
                    OnOrderInvalidated(Preferences.Current.Order, null);
                    break;
                }

                case OrderTransferType.HardDrive:
                {
                    // Saves to a user-chosen .orz file, prompting before overwriting and appending
                    // the extension when it is missing.
                    SaveFileDialog saveOrderDialog = new SaveFileDialog();
                    saveOrderDialog.FileName = Localized.String["UntitledOrder.Info"];
                    saveOrderDialog.OverwritePrompt = true;
                    saveOrderDialog.AddExtension = true;
                    saveOrderDialog.DefaultExt = "orz";
                    saveOrderDialog.Filter = Localized.String["OrderFormatNames.Info"] + " (*.orz)|*.orz";

                    if (saveOrderDialog.ShowDialog() == DialogResult.OK) {
                        // OnOrderSaveInProgress receives the State passed to Run and reports
                        // success by setting the dialog's result to OK, or to Abort on failure.
                        using (ProgressDialog progressDialog = ProgressDialog.CreateIndefinite(
                            OnOrderSaveInProgress))
                        {
                            progressDialog.InfoText = Localized.String["DocumentOpening.Info"];
                            progressDialog.InfoImage = ProgressDialog.GenericImage;

                            // The save works on the clone returned by order.Clone, packed into
                            // State with the file name, language and site.
                            DialogResult copyAndCompressResult = progressDialog.Run(
                                new State((Order)order.Clone(), saveOrderDialog.FileName)
                            );
                            // Only a successful save empties the live cart. On failure the order
                            // is kept, and the error message names the chosen file.
                            if (copyAndCompressResult == DialogResult.OK) {
                                order.Clear();
                                order.Invalidate();
                            }
                            else {
                                AlertDialog.Show(
                                    string.Format(
                                        Localized.String["SaveOrderFailedDialog.Message"],
                                        saveOrderDialog.FileName
                                    ),
                                    Localized.String["SaveOrderFailedDialog.Title"],
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1
                                );
                            }
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Opens an order item's document in the main document view. If a document is already open,
        /// the document view is selected first; when it already shows this location, or Deactivate
        /// refuses to give up the current document, nothing more happens. Otherwise the location is
        /// loaded and, on success, becomes the controller's document.
        /// </summary>
        protected void OnOrderItemEdit(OrderDataView orderView, string location)
        {
            DocumentController controller =
                Controller.Window.GetController(typeof(DocumentController)) as
                    DocumentController;

            if (controller != null) {
                OpenDocumentDialog dialog =
                    new OpenDocumentDialog();

                Document topmostDocument = controller.Document;
                if (topmostDocument != null) {
                    Controller.Window.SelectedController = controller;
                    if (String.Equals(
                            topmostDocument.Location,
                            location
                        ) ||
                        !controller.Deactivate())
                    {
                        return;
                    }
                }
                // Run loads the location; only on success is the loaded document handed to the
                // controller and its view selected.
                if (dialog.Run(location)) {
                    controller.Document =
                        dialog.Document;

                    Controller.Window.SelectedController =
                        controller;
                }
            }
        }
        /// <summary>
        /// Previews an order item. The open document is reused only when it has the same location
        /// and no unsaved changes. Otherwise the file is loaded into a separate Document, so
        /// unsaved edits are not what is previewed, and that copy is disposed after the dialog
        /// closes.
        /// </summary>
        protected void OnOrderItemPreview(OrderDataView orderView, string location)
        {
            DocumentController controller =
                Controller.Window.GetController(typeof(DocumentController)) as
                    DocumentController;

            if (controller != null) {
                Document topmostDocument = controller.Document;
                if (topmostDocument != null &&
                    String.Equals(topmostDocument.Location, location) &&
                    !topmostDocument.IsDirty)
                {
                    using (DocumentPreviewDialog dialog =
                        new DocumentPreviewDialog(topmostDocument))
                        dialog.ShowDialog();
                }
                else {
                    OpenDocumentDialog dialog =
                        new OpenDocumentDialog();

                    if (dialog.Run(location)) {
                        using (DocumentPreviewDialog previewDialog =
                            new DocumentPreviewDialog(dialog.Document))
                            previewDialog.ShowDialog();

                        dialog.Document.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Revalidates the coupon on every edit. order.Code is cleared first so a stale result
        /// never survives a change. Only text longer than three characters is looked up: "ABC"
        /// leaves no code, while "ABCD" calls GetCode with the stored credentials.
        /// </summary>
        protected void OnCouponTextBoxChanged(object sender, EventArgs e)
        {
            Order order = Preferences.Current.Order;
            string couponCode = couponTextBox.Text;

            order.Code = null;

            if (!String.IsNullOrEmpty(couponCode) &&
                   couponCode.Length > 3)
            {
                try
                {
                    WebService service = Preferences.Current.WebService;

                    order.Code = service.GetCode(
                        Preferences.Current.SCredentials, couponCode
                    );
                    // A Valid status shows the valid icon; any other status or a null code shows
                    // the warning icon. If GetCode throws, order.Code stays null and no icon is
                    // shown.
                    if (order.Code != null && order.Code.Status ==
                        WebCodeStatus.Valid)
                    {
                        couponPictureBox.Image = Localized.Image[
                            "Validate.Small"
                        ];
                    }
                    else {
                        couponPictureBox.Image = Localized.Image[
                            "Warning.Small"
                        ];
                    }
                }
                catch (Exception x) {
                    couponPictureBox.Image = null;
                    Log.Error(x);
                }
            }
            else {
                couponPictureBox.Image = null;
            }
            // Invalidated in every case, so the cart refreshes after each coupon edit.
            order.Invalidate();
        }
        /// <summary>
        /// Central refresh from the shared order and product list; it uses nothing from sender or
        /// e. It resolves the custom delivery place, computes the total, and rewrites the express,
        /// delivery type, country, address and item-list controls with their handlers detached, so
        /// none of these writes reach the order.
        /// </summary>
        protected void OnOrderInvalidated(object sender, EventArgs e)
        {
            WebProducts products = Preferences.Current.Products;
            Order order = Preferences.Current.Order;

            // Null when the product list has no express cost; the express checkbox is then
            // disabled and its price text left empty.
            WebProduct expressCost = products.FindExpressCost();
            bool customDeliveryValid = false;

            Order.Total total;
            int customDeliveryLocationIndex = 0;

            SuspendLayout();

            try {
                // Searches from index 1 because index 0 is the placeholder string, not a WebPlace.
                // If the order's CustomCode matches no listed place, or the search throws, the
                // index stays 0 and the code is cleared below.
                if (order.CustomCode != null) {
                    for (int i = 1, n = deliveryTypeCustomComboBox.Items.Count; i < n; ++i) {
                        WebPlace webPlace = (WebPlace)deliveryTypeCustomComboBox.Items[i];
                        if (string.Equals(webPlace.ID, order.CustomCode)) {
                            customDeliveryLocationIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception e2) {
                Log.Debug(e2);
            }
            // Keeps the order from holding a custom place the combo box no longer lists, for
            // example after OnProductsChanged rebuilt the places without it.
            if (customDeliveryLocationIndex == 0) {
                order.CustomCode = null;
            }
            // Computed after the custom code may have been cleared, so the price and express cost
            // match what is shown.
            total = order.GetTotal(products);

            expressOrderCheckBox.CheckedChanged -= OnExpressOrderButtonCheckedChanged;
            expressOrderCheckBox.Text = string.Format(
                Localized.String["ExpressOrder.Action"],
                ( expressCost != null ?
                   Localized.FractionToMoney(
                       expressCost.Price, products.Currency, true
                   ) :
                   ""
                )
            );
            // Checked follows whether the computed total includes an express cost, not the
            // IsExpressOrder flag itself.
            expressOrderCheckBox.Checked = (total.ExpressCost > 0);
            expressOrderCheckBox.Enabled = (expressCost != null);
            expressOrderCheckBox.CheckedChanged += OnExpressOrderButtonCheckedChanged;

            deliveryTypeCustomComboBox.SelectedValueChanged -= OnDeliveryTypeCustomSelectedValueChanged;
            // Selects the matched place, or the placeholder when there is none, without running
            // OnDeliveryTypeCustomSelectedValueChanged.
            deliveryTypeCustomComboBox.SelectedIndex = customDeliveryLocationIndex;
            deliveryTypeCustomComboBox.SelectedValueChanged += OnDeliveryTypeCustomSelectedValueChanged;

            // Applies the order's delivery type through the setter, which also enables the place
            // combo only for Custom.
            OrderDeliveryType = order.DeliveryType;

            // Detaches the address and country handlers so the selection and text assignments
            // below leave the order untouched. They are reattached after; the constructor's first
            // refresh is where they are attached for the first time.
            firstNameTextBox.TextChanged -= OnFirstNameTextChanged;
            lastNameTextBox.TextChanged -= OnLastNameTextChanged;
            countryComboBox.SelectedIndexChanged -= OnCountrySelectedIndexChanged;
            countyTextBox.TextChanged -= OnCountyTextChanged;
            cityTextBox.TextChanged -= OnCityTextChanged;
            streetTextBox.TextChanged -= OnStreetTextChanged;
            zipCodeTextBox.TextChanged -= OnZipCodeTextChanged;
            buildingTextBox.TextChanged -= OnBuildingTextChanged;
            apartmentTextBox.TextChanged -= OnApartmentTextChanged;
            commentsTextBox.TextChanged -= OnCommentsTextChanged;
            // An explicit country makes the address fields editable only for Postal or Carrier
            // delivery. Failures while selecting the stored code are ignored.
            if (!string.IsNullOrEmpty(order.DeliveryCountry)) {
                try {
                    countryComboBox.SelectedValue = order.DeliveryCountry;
                }
                catch (Exception) {}

                customDeliveryValid = (
                    order.DeliveryType == OrderDeliveryType.Postal  ||
                    order.DeliveryType == OrderDeliveryType.Carrier
                );
            }
            else {
                // No country selects the account-country entry at index 0, which keeps the address
                // fields empty and disabled.
                try {
                    countryComboBox.SelectedIndex = 0;
                }
                catch (Exception) {}
            }
            // The country cannot be changed while the delivery type is None.
            countryComboBox.Enabled = (order.DeliveryType != OrderDeliveryType.None);
            // Fields show the stored values only when editable; otherwise they show empty text.
            // Because the handlers are detached, the order keeps its stored values either way.
            firstNameTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryFirstName) ? order.DeliveryFirstName : "");
            lastNameTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryLastName) ? order.DeliveryLastName : "");
            zipCodeTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryZipCode) ? order.DeliveryZipCode : "");
            countyTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryCounty) ? order.DeliveryCounty : "");
            cityTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryCity) ? order.DeliveryCity : "");
            streetTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryStreet) ? order.DeliveryStreet : "");
            buildingTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryBuilding) ? order.DeliveryBuilding : "");
            apartmentTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryApartment) ? order.DeliveryApartment : "");
            commentsTextBox.Text = (customDeliveryValid && !string.IsNullOrEmpty(order.DeliveryComments) ? order.DeliveryComments : "");
            firstNameTextBox.Enabled = customDeliveryValid;
            lastNameTextBox.Enabled = customDeliveryValid;
            zipCodeTextBox.Enabled = customDeliveryValid;
            countyTextBox.Enabled = customDeliveryValid;
            cityTextBox.Enabled = customDeliveryValid;
            streetTextBox.Enabled = customDeliveryValid;
            buildingTextBox.Enabled = customDeliveryValid;
            apartmentTextBox.Enabled = customDeliveryValid;
            commentsTextBox.Enabled = customDeliveryValid;
            firstNameTextBox.TextChanged += OnFirstNameTextChanged;
            lastNameTextBox.TextChanged += OnLastNameTextChanged;
            countryComboBox.SelectedIndexChanged += OnCountrySelectedIndexChanged;
            countyTextBox.TextChanged += OnCountyTextChanged;
            cityTextBox.TextChanged += OnCityTextChanged;
            streetTextBox.TextChanged += OnStreetTextChanged;
            zipCodeTextBox.TextChanged += OnZipCodeTextChanged;
            buildingTextBox.TextChanged += OnBuildingTextChanged;
            apartmentTextBox.TextChanged += OnApartmentTextChanged;
            commentsTextBox.TextChanged += OnCommentsTextChanged;

            // The item count decides which view dataPanel holds. The swap happens only when the
            // wanted view is not already there, so repeated refreshes do not rebuild the panel.
            if (total.Count > 0) {
                if (!dataPanel.Controls.Contains(dataView)) {
                    dataPanel.Controls.Clear();
                    dataPanel.Controls.Add(dataView);
                }
                totalSumLabel.Text = string.Format(
                    Localized.String["OrderTotalSum.Info"],
                    Localized.FractionToMoney(
                        total.Price, products.Currency
                    )
                );
                detailsTableLayout.Enabled = (total.Count > 0);
            }
            else {
                if (!dataPanel.Controls.Contains(noDataPanel)) {
                    dataPanel.Controls.Clear();
                    dataPanel.Controls.Add(noDataPanel);
                }
                // An empty cart shows zero in the product currency and disables the details strip.
                totalSumLabel.Text = Localized.FractionToMoney(
                    0, products.Currency
                );
                detailsTableLayout.Enabled = false;
            }

            // ResumeLayout(false) ends the suspension without forcing an immediate layout pass.
            ResumeLayout(false);
        }
        /// <summary>
        /// Flips IsExpressOrder on each user change instead of reading Checked. The programmatic
        /// changes in OnOrderInvalidated happen with this handler detached, so they do not flip it.
        /// </summary>
        protected void OnExpressOrderButtonCheckedChanged(object sender, EventArgs e)
        {
            Order order = Preferences.Current.Order;
            order.IsExpressOrder = !order.IsExpressOrder;
            order.Invalidate();
        }
        /// <summary>
        /// Both the button being unchecked and the one being checked raise this event; only the
        /// checked one acts, and only if its type differs from the order's. For example, moving
        /// from Postal to Carrier: Postal fires unchecked and is ignored, then Carrier fires
        /// checked, the getter returns Carrier, and that is stored.
        /// </summary>
        protected void OnDeliveryTypeCheckedChanged(object sender, EventArgs e)
        {
            Order order = Preferences.Current.Order;
            if (((RadioButton)sender).Checked &&
                 OrderDeliveryType != order.DeliveryType)
            {
                order.DeliveryType = OrderDeliveryType;
                order.Invalidate();
            }
        }
        protected void OnDeliveryTypeCustomSelectedValueChanged(object sender, EventArgs e)
        {
            Order order = Preferences.Current.Order;
            try {
                int customDeliveryLocationIndex =
                    deliveryTypeCustomComboBox.SelectedIndex;

                // Index 0, the placeholder, or -1 for no selection clears CustomCode; any higher
                // index stores that WebPlace's ID. Errors are debug-logged, and then the order is
                // not invalidated.
                order.CustomCode = ( customDeliveryLocationIndex > 0 ?
                    ((WebPlace)deliveryTypeCustomComboBox.Items[customDeliveryLocationIndex]).ID : null
                );
                order.Invalidate();
            }
            catch (Exception x) {
                Log.Debug(x);
            }
        }
        protected void OnMeasurementUnitsChanged(Preferences preferences)
        {
            // The item list redraws its frame so it reflects the new units.
            dataView.InvalidateFrame();
        }
        /// <summary>
        /// Rebuilds the custom place list: the placeholder first, then each place from
        /// products.Places whose ID is also a key in the product list. With no products, or no such
        /// place, only the placeholder remains and the Custom radio and combo are disabled. The
        /// previous selection is not restored here; OnProductsChanged follows up with
        /// OnOrderInvalidated for that.
        /// </summary>
        protected void OnPlacesChanged(Preferences preferences)
        {
            WebProducts products = preferences.Products;

            deliveryTypeCustomComboBox.Items.Clear();
            deliveryTypeCustomComboBox.Items.Add(
                Localized.String["ChooseDelivery.Info"]
            );
            if (products != null) {
                foreach (WebPlace webPlace in
                         products.Places)
                {
                    if (products.ContainsKey(webPlace.ID)) {
                        deliveryTypeCustomComboBox.Items.Add(
                            webPlace
                        );
                    }
                }
            }
            bool customDeliveryValid = (
                deliveryTypeCustomComboBox.Items.Count > 1
            );
            deliveryTypeCustomRadioButton.Enabled = customDeliveryValid;
            deliveryTypeCustomComboBox.Enabled    = customDeliveryValid;
        }
        /// <summary>
        /// Order matters here. The item view gets the new products, the place list is rebuilt, and
        /// only then does the refresh map the order's CustomCode onto the new list, clearing it if
        /// its place is gone.
        /// </summary>
        protected void OnProductsChanged(Preferences preferences)
        {
            dataView.Products = preferences.Products;
            OnPlacesChanged(preferences);
            OnOrderInvalidated(this, null);
        }
        /// <summary>
        /// Input for OnOrderSaveInProgress: the order clone and target path, plus the culture name
        /// and site read when the State is built, before the save callback runs.
        /// </summary>
        protected class State
        {
            public readonly Order Order;
            public readonly string FileName;
            public readonly string Language;
            public readonly string Site;

            public State(Order order, string filename)
            {
                Order = order; FileName = filename;
                Language = Localized.Culture.Name;
                Site = Preferences.Current.Site;
            }
        }
        /// <summary>
        /// Writes an order file. Each item's document is loaded, opened, stamped with metadata and
        /// saved uncompressed to its own temp file. The temp documents are packaged into a temp
        /// file, which is copied over the chosen path, and then all temp files are deleted. A
        /// recorded error message stops the work and turns the dialog result into Abort instead of
        /// OK.
        /// </summary>
        protected void OnOrderSaveInProgress(ProgressDialog dialog, object contextInfo)
        {
            State state = (State)contextInfo;
            // Holds the error message; null at the end means success.
            string exception = null;
            try
            {
                // The file name without its extension becomes the base name in each document's
                // metadata, so "cart.orz" gives "cart".
                string baseName = Path.GetFileNameWithoutExtension(state.FileName);

                List<Document> ordered = new List<Document>();
                foreach (Order.DataItem orderDocumentItem in state.Order) {
                    // Items whose document cannot be loaded come back null and are skipped without
                    // an error.
                    Document orderedDocument = Document.FromFile(
                        orderDocumentItem.Attributes.Location
                    );
                    if (orderedDocument != null) {
                        string orderedFileName = Path.GetFileName(
                            orderedDocument.Location
                        );
                        // An open failure records a message naming the file and stops the loop;
                        // documents already copied are still cleaned up below.
                        if (!orderedDocument.Open(null, new DocumentIOEventHandler(
                            new Uploader.DocumentState(dialog).OnOpenProgressed)))
                        {
                            exception = string.Format(
                                Localized.String["FailedToOpenDocument.Info"],
                                orderedFileName
                            );
                            break;
                        }
                        // The index argument is ordered.Count, the document's position among those
                        // copied so far, so skipped items leave no gaps: 0, 1, 2 and so on.
                        // Credential and user are passed as new, empty instances.
                        orderedDocument.Metadata = new Metadata(
                            baseName, ordered.Count, 
                            state.Order.DeliveryType.ToString(),
                            state.Order.TransferType.ToString(),
                            SystemVersion.Description,
                            orderDocumentItem.Quantity,
                            0, 0, 0, null,
                            state.Language,
                            state.Site,
                            new WebCredential(), 
                            new WebUser());

                        // copy the input document to a temporary location...
                        orderedDocument.Location = System.IO.Path.GetTempFileName();
                        // Location was just pointed at a new file from Path.GetTempFileName, which
                        // creates it empty, so ToFile writes the copy there instead of over the
                        // original.
                        if (orderedDocument.ToFile(
                            DocumentCompression.None,
                            new DocumentIOEventHandler(
                                new Uploader.DocumentState(dialog).OnSaveProgressed)))
                        {
                            ordered.Add(orderedDocument);
                        }
                        else {
                            exception = string.Format(
                                Localized.String["FailedToCopyDocument.Info"],
                                orderedFileName
                            );
                            break;
                        }
                    }
                }
                // Zero copied documents ends with the no-orders message, replacing any earlier
                // one. This happens for an empty order, for every item being skipped, or for a
                // failure on the first item.
                if (ordered.Count > 0) {
                    // compress the documents to a temporary file and copy
                    // it to the final order file...
                    string tempFileName = System.IO.Path.GetTempFileName();
                    // While packaging, the bar switches to marquee because no step count is
                    // reported.
                    dialog.InfoStyle = ProgressBarStyle.Marquee;
                    dialog.InfoStatus = 0;
                    dialog.InfoText = Localized.String["CompressingOrder.Info"];
                    // Packaging runs only if every document was copied. The temp package is copied
                    // over the chosen file, overwriting it.
                    if (exception == null) {
                        if (Package.ToFile(tempFileName, ordered, null)) {
                            try {
                                System.IO.File.Copy(tempFileName, state.FileName, true);
                            }
                            catch (Exception x) {
                                exception = x.Message;
                                Log.Error(x);
                            }
                        }
                        else {
                            exception = Localized.String["FailedToCompressOrder.Info"];
                        }
                    }
                    // cleanup the temporary output and input document files
                    // that have been created above...
                    try {
                        // The temp package is deleted whether or not packaging succeeded; a
                        // deletion failure is only logged.
                        System.IO.File.Delete(tempFileName);
                    }
                    catch (Exception x) {
                        Log.Error(x);
                    }
                    // Cleanup switches back to a block bar driven by the per-document percentage
                    // below.
                    dialog.InfoStyle = ProgressBarStyle.Blocks;
                    dialog.InfoStatus = 0;
                    dialog.InfoText = Localized.String["CleaningUpOrder.Info"];

                    // Progress uses decimals so the share is not cut to zero by integer division;
                    // 4 documents report 0, 25, 50 and 75 percent.
                    for (int i = 0; i < ordered.Count; ++i)
                    {
                        Document orderedDocument = ordered[i];
                        dialog.InfoStatus = (int)Math.Floor(
                            new decimal(i) / new decimal(ordered.Count) * 100
                        );
                        // Deletes the temporary copy, since each document's Location now points at
                        // its temp file.
                        orderedDocument.Delete();
                    }
                }
                else {
                    exception = Localized.String["NoOrdersToSend.Info"];
                }
            }
            catch (Exception x) {
                // An unexpected exception keeps an earlier message or sets "Unknown", so the
                // result becomes Abort.
                if (exception == null) {
                    exception = "Unknown";
                }
                Log.Error(x);
            }
            // OnOrderButtonClicked checks this result to decide whether to clear the cart or show
            // the save error.
            dialog.DialogResult = (
                exception == null ?
                    DialogResult.OK :
                    DialogResult.Abort
            );
        }
    }
}
