using System;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
  /// <summary>What the tests of forms share: the private members of a form, and a thread of its own for it.</summary>
  internal static class FormsHelpers
  {
    internal static T Field<T>(object o, string name)
    {
      return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    internal static void Call(object o, string name, params object[] args)
    {
      o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
    }

    /// <summary>Runs the action on a new STA thread (the thread of the forms it makes) and rethrows its exception.</summary>
    internal static void OnStaThread(Action action)
    {
      Exception error = null;
      var t = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
      t.SetApartmentState(ApartmentState.STA);
      t.Start();
      Assert.True(t.Join(60000), "the forms thread did not end");
      if (error != null)
        throw new Exception("forms thread failed", error);
    }
  }
}
