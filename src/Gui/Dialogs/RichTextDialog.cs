/*
 * Shows read-only rich text in a resizable window. Its text comes from a plain string, from RTF
 * bytes stored in an assembly resource, or from an RTF stream. Each public constructor first runs
 * the protected one, which builds the docked, borderless text box and wires its link clicks to
 * MainWindow.ShowURL. Load failures are logged, not thrown, so the dialog still opens, possibly
 * empty.
 */
#pragma warning disable 0168

using Fenrinix.Core;
using Fenrinix.Core.Utils;

using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Fenrinix.Gui.Dialogs
{
  public class RichTextDialog: Form
  {
    // Properties
    protected RichTextBox textBox;

    // Constructor
    protected RichTextDialog(
      string title)
    {
      this.textBox = new RichTextBox();
      this.textBox.BackColor = SystemColors.ControlLightLight;
      this.textBox.BorderStyle = BorderStyle.None;
      this.textBox.Dock = DockStyle.Fill;
      this.textBox.BulletIndent = 20;
      this.textBox.Location = new Point(0, 0);
      this.textBox.ReadOnly = true;
      this.textBox.ScrollBars = RichTextBoxScrollBars.Vertical;
      this.textBox.Size = new Size(530, 441);
      this.textBox.LinkClicked += new LinkClickedEventHandler(this.OnTextBoxLinkClicked);
      this.textBox.TabIndex = 0;
      this.textBox.Text = "";
      // Layout is suspended while the form's size, scaling and child control are set, and resumed
      // once at the end.
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      // The form takes the box's background so the padded strip on the left blends with the text
      // area.
      this.BackColor = this.textBox.BackColor;
      this.Padding = new Padding(10, 0, 0, 0);
      this.ClientSize = new Size(530, 441);
      this.Controls.Add(this.textBox);
      this.MinimumSize = new Size(400, 300);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Icon = Preferences.Icon;
      this.Text = title;
      this.ResumeLayout(false);
    }

    public RichTextDialog(
      string title,
      string text): this(title)
    {
      // A null or empty text both give an empty box.
      this.textBox.Text = (!string.IsNullOrEmpty(text)? text: "");
    }

    public RichTextDialog(
      string title,
      string src,
      string key,
      string _key): this(title)
    {
      try
      {
        ResourceManager resourceManager = new ResourceManager(src, Assembly.GetExecutingAssembly());
        try
        {
          // If the resource is missing or not a byte array, the cast yields null and the
          // MemoryStream constructor throws, which sends control to the fallback key.
          using (Stream stream = new MemoryStream(resourceManager.GetObject(key) as byte[]))
            this.textBox.LoadFile(stream, RichTextBoxStreamType.RichText);
        }
        catch (System.Exception)
        {
          // The fallback is tried only when a second key is given and differs from the first; if
          // it fails too, the outer handler logs the primary key.
          if (_key != null && !string.Equals(key, _key))
          {
            using (Stream stream = new MemoryStream(resourceManager.GetObject(_key) as byte[]))
              this.textBox.LoadFile(stream, RichTextBoxStreamType.RichText);
          }
        }
        resourceManager.ReleaseAllResources();
      }
      catch (System.Exception)
      {
        Log.Error(@"Resource '{0}' in '{1}' could not be read", key, src);
      }
    }

    public RichTextDialog(
      string title,
      Stream data): this(title)
    {
      try
      {
        this.textBox.LoadFile(data, RichTextBoxStreamType.RichText);
      }
      catch (System.Exception exception)
      {
        // An unreadable stream leaves the box empty and only logs the exception.
        Log.Error(exception);
      }
    }

    // Event Handlers
    protected void OnTextBoxLinkClicked(
      object sender,
      LinkClickedEventArgs e)
    {
      // The clicked link's text is passed unchanged to the main window for opening.
      MainWindow.ShowURL(e.LinkText);
    }
  }
}
