// Stand-in: the element collections of the chart library. A change repaints the owning chart
// unless updates are suspended.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public abstract class ChartElement
  {
    /// <summary>
    /// Repaints the chart holding this element (set when it is added to a chart's collection).
    /// </summary>
    internal Action Changed;

    public object Tag { get; set; }

    protected void OnChanged()
    {
      if (Changed != null)
        Changed();
    }
  }

  public abstract class ChartNamedElement : ChartElement
  {
    public virtual string Name { get; set; } = String.Empty;
  }

  public class ChartElementCollection<T> : Collection<T> where T : ChartElement
  {
    private int m_SuspendCount;

    /// <summary>
    /// Called after each change to repaint the chart (set by the owner).
    /// </summary>
    internal Action Changed;

    public void SuspendUpdates()
    {
      m_SuspendCount++;
    }

    public void ResumeUpdates()
    {
      if (m_SuspendCount > 0)
        m_SuspendCount--;
      OnChanged();
    }

    protected void OnChanged()
    {
      if (m_SuspendCount == 0 && Changed != null)
        Changed();
    }

    protected override void InsertItem(int index, T item)
    {
      item.Changed = Changed;
      base.InsertItem(index, item);
      OnChanged();
    }

    protected override void SetItem(int index, T item)
    {
      item.Changed = Changed;
      base.SetItem(index, item);
      OnChanged();
    }

    protected override void RemoveItem(int index)
    {
      base.RemoveItem(index);
      OnChanged();
    }

    protected override void ClearItems()
    {
      base.ClearItems();
      OnChanged();
    }
  }

  public class ChartNamedElementCollection<T> : ChartElementCollection<T> where T : ChartNamedElement
  {
    public T this[string name]
    {
      get
      {
        int i = IndexOf(name);
        if (i < 0)
          throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "No element named '{0}' in the collection.", name));
        return this[i];
      }
    }

    public int IndexOf(string name)
    {
      for (int i = 0; i < Count; i++)
        if (this[i].Name == name)
          return i;
      return -1;
    }

    public T FindByName(string name)
    {
      int i = IndexOf(name);
      return i < 0 ? null : this[i];
    }

    /// <summary>
    /// An element added without a name gets the first free one of the form "Series1",
    /// "ChartArea1"..., as in the real library.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
      if (String.IsNullOrEmpty(item.Name))
      {
        int n = 1;
        while (IndexOf(typeof(T).Name + n) >= 0)
          n++;
        item.Name = typeof(T).Name + n;
      }
      else if (IndexOf(item.Name) >= 0)
        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "An element named '{0}' is already in the collection.", item.Name));
      base.InsertItem(index, item);
    }
  }

  public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
  {
    internal Chart Owner;

    protected override void InsertItem(int index, ChartArea item)
    {
      item.Owner = Owner;
      base.InsertItem(index, item);
    }
  }

  public class SeriesCollection : ChartNamedElementCollection<Series>
  {
    internal Chart Owner;

    protected override void InsertItem(int index, Series item)
    {
      item.Points.Changed = Changed;
      item.Owner = Owner;
      base.InsertItem(index, item);
    }
  }

  public class LegendCollection : ChartNamedElementCollection<Legend>
  {
  }

  public class TitleCollection : ChartNamedElementCollection<Title>
  {
  }

  public class LegendCellColumnCollection : ChartNamedElementCollection<LegendCellColumn>
  {
  }

  public class StripLinesCollection : ChartElementCollection<StripLine>
  {
  }

  public class DataPointCollection : ChartElementCollection<DataPoint>
  {
    private readonly Series m_Series;

    internal DataPointCollection(Series series)
    {
      m_Series = series;
    }

    public int AddXY(double xValue, double yValue)
    {
      Add(new DataPoint(xValue, yValue));
      return Count - 1;
    }

    /// <summary>
    /// X and Y given as objects: a DateTime becomes its OLE Automation date, anything else is
    /// converted to double.
    /// </summary>
    public int AddXY(object xValue, params object[] yValue)
    {
      DataPoint p = new DataPoint();
      p.XValue = DataPoint.ToDouble(xValue);
      p.SetValueY(yValue);
      Add(p);
      return Count - 1;
    }

    protected override void InsertItem(int index, DataPoint item)
    {
      item.m_Series = m_Series;
      base.InsertItem(index, item);
    }
  }
}
