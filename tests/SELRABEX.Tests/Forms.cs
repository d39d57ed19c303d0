using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Reaching into the program's forms: their controls by name, their private fields, and a field
/// edited as the user leaves it.
/// </summary>
public static class Forms
{
    public static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true).Single();
    }

    public static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
    }

    public static void Edit(Control c, string text)
    {
        c.Text = text;
        typeof(Control).GetMethod("OnValidated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
    }
}
