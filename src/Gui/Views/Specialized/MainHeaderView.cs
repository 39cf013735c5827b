/*
 * Draws a header that shows either one title across its whole width or three titles in columns
 * that follow two splitters' positions. Text and Invalidate set the titles, and painting splits
 * the area only when at least two titles are non-null. The splitters' SplitterMoved events are
 * hooked in the constructor and unhooked in Dispose, so the header repaints as the side panes are
 * resized.
 */
using Fenrinix.Core.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views.Specialized {

  // Main header
  public class MainHeaderView: HeaderView {
    /// <summary>
    /// A null title counts as absent for IsMultiple.
    /// </summary>
    public string   LTitle;
    public string   CTitle;
    public string   RTitle;
    
    // Splitters
    protected Splitter     lSplitter;
    protected Splitter     rSplitter;
    
    // Create instance
    public MainHeaderView(Splitter lSplitter, Splitter rSplitter) {
      this.LTitle = null;
      this.CTitle = null;
      this.RTitle = null;

      this.lSplitter= lSplitter;
      // Both splitters must be non-null, since handlers are attached right away.
      this.lSplitter.SplitterMoved+= new SplitterEventHandler(
        OnSplitterMoved);
        
      this.rSplitter= rSplitter;
      this.rSplitter.SplitterMoved += new SplitterEventHandler(
        OnSplitterMoved);
    }

    public bool IsMultiple {
      get {
        int count = 0;
        if(LTitle!=null)
          count++;
        if(CTitle!=null)
          count++;
        if(RTitle!=null)
          count++;
        // Two or more non-null titles select the three-column layout.
        return((count>1)? true : false);
      }
    }
    
    public override string Text {
      // Get text
      get  {  return(base.Text);  }
      // Setting Text keeps only the center title, which returns the header to single-title
      // painting.
      set {
        // Set title and update
        this.LTitle= null;
        this.CTitle= value;
        this.RTitle= null;
        base.Text= value;
      }
    }

    // Invalidate titles 
    public void Invalidate(string lTitle, string cTitle, string rTitle)  {
      // Check modifications
      bool modified= false;
      if(!String.Equals(LTitle, lTitle)) {
        LTitle= lTitle;
        modified= true;
      }
      if(!String.Equals(CTitle, cTitle)) {
        CTitle= cTitle;
        modified= true;
      }
      if(!String.Equals(RTitle, rTitle)) {
        RTitle= rTitle;
        modified= true;
      }
      // Repaints only when at least one title changed; String.Equals treats two nulls as equal.
      if(modified)  {
        // Refresh
        base.Invalidate();
      }
    }
    
    // Handles paint event
    protected override void OnPaint(PaintEventArgs e) {
      Rectangle displayRectangle = this.DisplayRectangle;
      if(this.IsMultiple) {
        // For example, with width 800, left position 200 and right position 150, the columns start
        // at 0, 200 and 650 with widths 200, 450 and 150.
        int lWidth= this.lSplitter.SplitPosition;
        int rWidth= this.rSplitter.SplitPosition;
        this.DrawText(e.Graphics, this.LTitle, new Rectangle(
          displayRectangle.X,  displayRectangle.Y, lWidth,  displayRectangle.Height));
        this.DrawText(e.Graphics, this.CTitle, new Rectangle(
          displayRectangle.X+lWidth,  displayRectangle.Y, displayRectangle.Width-lWidth-rWidth,
          displayRectangle.Height));
        this.DrawText(e.Graphics, this.RTitle, new Rectangle(
          displayRectangle.X+displayRectangle.Width-rWidth,  displayRectangle.Y, rWidth,
          displayRectangle.Height));
      }  else  {
        // In single mode only CTitle is drawn, across the whole area.
        this.DrawText(e.Graphics, this.CTitle, displayRectangle);
      }
    }

    // Handles splitter position changes
    protected void OnSplitterMoved(object sender, SplitterEventArgs e) {
      // Update
      if(this.IsMultiple) {
        // Single mode ignores the splitter positions, so a move needs no repaint then.
        base.Invalidate();
      }
    }

    // Dispose resource
    protected override void Dispose(bool disposing) {
      // A new delegate for the same method and target compares equal, so it removes the handler
      // added in the constructor.
      if(disposing) {
        // Remove splitters
        lSplitter.SplitterMoved-= new SplitterEventHandler(
          OnSplitterMoved);
        rSplitter.SplitterMoved-= new SplitterEventHandler(
          OnSplitterMoved);
      }
      base.Dispose(disposing);
    }
  }
}
