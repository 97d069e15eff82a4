/*
 * Serializable set of interface colours: three main-form background shades, plus background and
 * foreground colours for the main status strip.
 */
using System;

using System.Xml.Serialization;
using System.Management;
using System.Drawing;

namespace GALDELIX.Forms
{
 /// <summary>Стили интерфейса</summary>
 [Serializable]
   internal class ProgramFormsSkin
 {
  public Color MainForm_BackColorLite = Color.FromArgb(214, 219, 233);
  public Color MainForm_BackColor = Color.FromArgb(54, 78, 111);
  public Color MainForm_BackColorDark = Color.FromArgb(041, 057, 085);

  public Color MainFormStatusStrip_BackgroundColor = System.Drawing.Color.DarkBlue;
  public Color MainFormStatusStrip_FrontColor = System.Drawing.Color.White;

 }
}
