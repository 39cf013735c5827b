using System;
using System.Collections.Generic;
using Fenrinix.Core;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;
using Xunit;

namespace Fenrinix.Tests
{
    public class ResourcesTests
    {
        private static Document NewBook(DocumentCover cover, int photos)
        {
            PhotobookGenerator generator = new PhotobookGenerator();
            generator.Cover = cover;
            generator.Paper = Paper.SQ3;
            generator.CoverTitle = "Summer";
            for (int i = 0; i < photos; i++)
                generator.Images.Add("p" + i + ".jpg");
            return generator.CreateDocument(Preferences.Current.Layouts);
        }

        /// <summary>Picks the first holiday country, the only one shipped ("ee").</summary>
        private class HolidaysDialog : PhotocalendarFromTemplateDialog
        {
            public HolidaysDialog(Paper paper) : base(paper) { holidaysComboBox.SelectedIndex = 0; }
        }

        [Fact]
        public void GeneratedPhotobookTakesItsFieldsFromTheShippedLayouts()
        {
            // A hard cover book starts with a copy of the front cover, which only the front cover
            // layout gives a title; without a layout the generator clears the page.
            Document book = NewBook(DocumentCover.Kapa, 30);

            Page cover = book.Pages[0];
            Assert.Equal("Summer", cover.FindTextFields(true)[0].Text);
            Assert.EndsWith("p0.jpg", cover.FindImageFields(true)[0].Location);
            // Every 2, 3 and 4 photo layout starts 4% in; the generator's own grid 20 units in.
            for (int i = 1; i < book.Pages.Count; i++)
            {
                List<ImageField> fields = book.Pages[i].FindImageFields(true);
                Assert.InRange(fields.Count, 2, 4);
                Assert.Equal((float)Math.Round(book.Pages[i].Size.Width * 0.04), fields[0].Bounds.X);
            }
        }

        [Fact]
        public void PhotocalendarDialogOffersATemplateForEveryCalendarPaper()
        {
            foreach (Paper paper in Paper.Cal)
                using (PhotocalendarFromTemplateDialog dialog = new PhotocalendarFromTemplateDialog(paper))
                {
                    Document calendar = dialog.Document;
                    Assert.Equal(paper, calendar.Paper);
                    Assert.Equal(DocumentStyle.Photocalendar, calendar.Style);
                    Assert.Equal(24, calendar.Pages.Count);
                }
        }

        [Fact]
        public void EstonianHolidaysLandOnTheChosenCalendar()
        {
            using (HolidaysDialog dialog = new HolidaysDialog(Paper.Cal[0]))
            {
                Calendar calendar = dialog.Document.Calendar;
                // Independence Day, 24 February, and Christmas Eve, zero-based month and day.
                Assert.NotNull(calendar[DateEvaluator.Parse("1/23")]);
                Assert.NotNull(calendar[DateEvaluator.Parse("11/23")]);
            }
        }

        [Fact]
        public void BasketPricesAPhotobookWithTheShippedProducts()
        {
            Order order = new Order();
            order.Add(new Order.DataItem(NewBook(DocumentCover.Kapa, 0)) { Quantity = 3 });
            order.DeliveryType = OrderDeliveryType.Postal;

            Order.Total total = order.GetTotal(Preferences.Current.Products);

            // Three FRKSQ310 at 34.90 and 700 g: 10% off from three copies, postal tier from 2 kg.
            Assert.Equal("EUR", total.Currency);
            Assert.Equal(2100, total.Weight);
            Assert.Equal(-1047, total.Discount);
            Assert.Equal(690, total.ShippingCost);
            Assert.Equal(3 * 3490 - 1047 + 690, total.Price);

            // A fixed amount off in the order's currency: the percentage leaves shipping out.
            order.Code = new WebCode(1047, "EUR", "FIXED", WebCodeStatus.Valid);
            total = order.GetTotal(Preferences.Current.Products);
            Assert.Equal(-2094, total.Discount);
            Assert.Equal(20, total.DiscountPercentage);
            order.Dispose();
        }
    }
}
