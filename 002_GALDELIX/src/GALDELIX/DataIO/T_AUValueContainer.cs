/*
 * Holds a value, its formatted text, an update flag and millisecond timestamps.
 */
namespace GALDELIX.DataIO
{
 class T_AUValueContainer
 {
  public bool UpdateEnabled;
  public long Last_BeginUpdateMS;
  public long Last_UpdatedMS;

  public string FormattedValue;
  public object ObjValue;

 }
}
