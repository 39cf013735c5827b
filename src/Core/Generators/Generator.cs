/*
 * Base for page and document generators, holding the cover kind, image paths and paper size. It
 * also has helpers that build a page with a grid of images and assign an effect to every image
 * field on a page.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Fenrinix.Core.Generators
{
	public abstract class Generator
	{
		public static readonly Random Random;

		public DocumentCover Cover;
		public List<String> Images;
		public Paper Paper;

		public abstract Int32 PageIndex { get; }
		public abstract Int32 PageCount { get; }

		public abstract Page CreateXPage(Layouts layouts, PageStyle style);
		public abstract Document CreateDocument(Layouts layouts);

		static Generator()
		{
			Random = new Random();
		}

		public static void ApplyEffect(Page page, Effect effect)
		{
			for (int i = 0; i < page.Graphics.Count; i++){
				if (page.Graphics[i] is ImageField) {
					ImageField img = (ImageField) page.Graphics[i];
					img.Effect = effect;
				}
			}
		}

		public Generator()
		{
			Cover = DocumentCover.Photo;
			Images = new List<String>();
			Paper = Paper.Default;
		}

		public Page CreatePage(String[] images, Boolean randomize)
		{
			Page page = new Page();

			if (images != null && images.Length > 0){
				// Columns come from the square root of the image count and rows from the
				// remainder. For example, 5 images give 2 columns and 3 rows, which are swapped to
				// 3 by 2 on a wide page.
				Int32 cols = (Int32) Math.Floor(Math.Sqrt(images.Length));
				Int32 rows = (Int32) Math.Ceiling((Double) images.Length / cols);

				RectangleF bounds = new RectangleF(PointF.Empty, page.GetSize(Paper));
				if (bounds.Width > bounds.Height && rows > cols){
					Int32 i = cols;
					cols = rows;
					rows = i;
				}

				bounds.Width /= cols;
				bounds.Height /= rows;
				for (int i = 0; i < cols; i++){
					for (int j = 0; j < rows; j++){
						// Cells are filled row by row, and positions past the image count stay
						// empty. Each cell is shrunk by 20 on every side.
						Int32 pos = j * cols + i;
						if (pos < images.Length) {
							page.Graphics.Add(new ImageField()
							{ Location = images[pos], Bounds = Rectangle.Round(RectangleF.Inflate(new RectangleF(
								bounds.X + bounds.Width * i, bounds.Y + bounds.Height * j,
								bounds.Width, bounds.Height), -20, -20)) });
						}
					}
				}
			}

			return page;
		}

		public void SetPhotos(PhotoList photos)
		{
			// Replaces the list. A null photo list just empties it.
			Images.Clear();
			if (photos != null){
				foreach (String photo in photos.Files){
					Images.Add(photo);
				}
			}
		}
	
	}
}
