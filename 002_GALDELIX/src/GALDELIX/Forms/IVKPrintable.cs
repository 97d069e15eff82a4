/*
 * Printing contract: a count of print tasks, the printable objects for each task index within the
 * page borders, and top and bottom titles drawn for a page number with Graphics.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GALDELIX.Forms
{
    internal interface IVKPrintable
    {
        int PrintableTasksCount { get; }
        IList<APrintableObject> InitAndGetPrintableObjects(int prnTaskIndex, RectangleF pageBorders, object userData);
        string DocumentName { get; }
        float DrawTopPageTitle(int pageNumber, RectangleF pageBorders, System.Drawing.Graphics gr);
        float DrawBottomPageTitle(bool drawEnable, int pageNumber, float curY, RectangleF pageBorders, System.Drawing.Graphics gr, bool isLastPage);
    }
}
