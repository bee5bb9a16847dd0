/*
 * Records which of four engines changed as flags, with Changed true when at least one flag is set.
 * Each flag setter recounts all four flags into a private count that has no public setter, so
 * Changed always follows the flags. ToString lists the flags for logging.
 */
using System.Text;

namespace VesselViewMobile.Core.Engine.Models
{
  public class ChangedEngines
  {
    private bool _engine1 = false;
    private bool _engine2 = false;
    private bool _engine3 = false;
    private bool _engine4 = false;
    private int _count = 0;

    public bool Engine1
    {
      get { return _engine1; }
      set { _engine1 = value; AdjustCount(); }
    }

    public bool Engine2
    {
      get { return _engine2; }
      set { _engine2 = value; AdjustCount(); }
    }

    public bool Engine3
    {
      get { return _engine3; }
      set { _engine3 = value; AdjustCount(); }
    }

    public bool Engine4
    {
      get { return _engine4; }
      set { _engine4 = value; AdjustCount(); }
    }

    /// <summary>
    /// Derived, not stored: e.g. only Engine4 true gives a count of 1, so Changed is true; clearing
    /// Engine4 drops the count to 0.
    /// </summary>
    public bool Changed
    {
      get { return _count > 0; }
    }

    private void AdjustCount()
    {
      int count = 0;
      count += Engine1 ? 1 : 0;
      count += Engine2 ? 1 : 0;
      count += Engine3 ? 1 : 0;
      count += Engine4 ? 1 : 0;
      _count = count;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("ChangedEngines:");
      sb.Append("Engine1=" + _engine1.ToString() + ",");
      sb.Append("Engine2=" + _engine2.ToString() + ",");
      sb.Append("Engine3=" + _engine3.ToString() + ",");
      sb.Append("Engine4=" + _engine4.ToString());

      return sb.ToString();
    }
  }
}
