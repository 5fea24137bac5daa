/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Drawing.Drawing2D;
using System.Windows.Controls;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TelnoRen.Present.Report
{
    class UserControlConverter
    {
        public UserControlConverter()
        {
            
        }
    }
}
