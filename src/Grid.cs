/*
 * Snapping helper for points on a page. Guides are the X and Y coordinates of other graphics'
 * drawing points, kept sorted so FindMatch can binary-search them. Apply moves a point onto the
 * nearest guide within Magnet units when SnapToGuides is on, then rounds it when SnapToPoint is
 * on. Guides are not kept in step with the page; SetGuides or AddGuides must rebuild them after
 * changes. SnapToGrid, ShowGrid, ShowGridInFront, Color and Size get defaults here but are not
 * read by this class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenrinix.Core;

namespace Fenrinix
{
    public class Grid
    {
        public bool SnapToGuides;
        public bool SnapToGrid;
        public bool SnapToPoint;
        public bool ShowGrid;
        public bool ShowGridInFront;
        public Color Color;
        public float Size;
        public int Magnet;
        /// <summary>
        /// hGuides holds Y values and vGuides holds X values. Each list is sorted and free of
        /// duplicates.
        /// </summary>
        protected List<float> hGuides;
        protected List<float> vGuides;

        public Grid()
        {
            SnapToGrid = true;
            SnapToGuides = false;
            SnapToPoint = true;
            ShowGrid = false;
            ShowGridInFront = false;
            Magnet = 5;
            Size = Core.Utils.Length.CM(1);
            Color = Color.LightGray;
            hGuides = new List<float>();
            vGuides = new List<float>();
        }
        public void ClearGuides()
        {
            hGuides.Clear();
            vGuides.Clear();
        }
        public void AddGuides(Page page, Graphic exclude)
        {
            AddGuides(page, exclude, true, true);
        }
        public void AddGuides(Page page, Graphic exclude, bool horiz, bool vert)
        {
            if (page != null && (horiz || vert))
            {
                foreach (Graphic other in page)
                {
                    // The excluded graphic, compared by reference, contributes no guides.
                    if (other != exclude)
                    {
                        foreach (var p in other.DrawingPoints)
                        {
                            // The Contains check is a linear scan, which keeps each list free of
                            // duplicates.
                            if (horiz && !hGuides.Contains(p.Y))
                            {
                                hGuides.Add(p.Y);
                            }
                            if (vert && !vGuides.Contains(p.X))
                            {
                                vGuides.Add(p.X);
                            }
                        }
                    }
                }
                // Only the lists that were added to are re-sorted. FindMatch depends on sorted
                // order.
                if (horiz)
                {
                    hGuides.Sort();
                }
                if (vert)
                {
                    vGuides.Sort();
                }
            }
        }
        public void SetGuides(Page page, Graphic exclude)
        {
            ClearGuides();
            AddGuides(page, exclude);
        }
        public bool GetGuide(PointF p, out float? x, out float? y)
        {
            // X snaps to vertical guides and Y to horizontal ones, each independently.
            x = FindMatch(vGuides, p.X, Magnet);
            y = FindMatch(hGuides, p.Y, Magnet);
            return x.HasValue || y.HasValue;
        }
        public PointF Apply(PointF p)
        {
            float? x, y;
            
            if (SnapToGuides && GetGuide(p, out x, out y))
            {
                if (x.HasValue) p.X = x.Value;
                if (y.HasValue) p.Y = y.Value;
            }
            if (SnapToPoint)
            {
                // Rounding comes after guide snapping, so a snapped coordinate is rounded as well.
                p = Point.Round(p);
            }
            return p;
        }
        /// <summary>
        /// An exact hit returns the item itself. Otherwise the complement of the BinarySearch
        /// result is the insertion index. Past either end only the end value is compared; in
        /// between, the closer of the two neighbors wins, and ties go right. Example: guides
        /// [10,20,40] with magnet 5. Item 23 has distances 3 and 17, so it returns 20. Item 31 has
        /// distances 11 and 9, neither within 5, so it returns null. An empty list returns null.
        /// </summary>
        protected float? FindMatch(List<float> array, float item, float magnet)
        {
            if (array.Count > 0)
            {
                float left, right, lDist, rDist;
                int index = array.BinarySearch(item);
                if (index >= 0)
                {
                    return item;
                }
                index = ~index;
                if (index >= array.Count)
                {
                    left = right = array[array.Count - 1];
                    rDist = lDist = Math.Abs(item - left);
                }
                else if (index <= 0)
                {
                    left = right = array[0];
                    rDist = lDist = Math.Abs(item - left);
                }
                else
                {
                    left = array[index - 1];
                    right = array[index];
                    lDist = Math.Abs(item - left);
                    rDist = Math.Abs(item - right);
                }
                if (lDist <= magnet || rDist <= magnet)
                {
                    return lDist < rDist ? left : right;
                }
            }
            return null;
        }
    }
}
