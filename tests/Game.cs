/*
 * Test base that resets the files beside the program, launches MainForm and drives it through
 * reflection. Private fields are read and written by name, protected and timer handlers are
 * invoked directly, and menu items are found by their text and clicked. Subclasses call Start or
 * StartGame, then use Menu, Key, Mouse, Tick and ClickCard, and check state through Screen, Field
 * and Cards.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MelteVia;

/// <summary>
/// Starts MainForm as Main does and reaches the parts that a player reaches through the screen.
/// Every test starts with no settings, scores or language files beside the program, and leaves none.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Directory of the assembly holding MainForm, so these paths point at the files the program
    /// reads and writes beside itself.
    /// </summary>
    public static readonly string Dir = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
    public static readonly string Cfg = Path.Combine(Dir, "nspairs.cfg");
    public static readonly string Scores = Path.Combine(Dir, "nsmemscore.dat");
    public static readonly string LangDir = Path.Combine(Dir, "lang");

    protected MainForm form;

    /// <summary>
    /// xUnit builds a fresh instance for each test and disposes it afterwards, so Clean runs both
    /// before and after every test.
    /// </summary>
    protected GameTest() { Clean(); }

    public void Dispose()
    {
        if (form != null) form.Dispose();
        Clean();
    }

    static void Clean()
    {
        // File.Delete does nothing when the file is absent, so only the directory needs an
        // existence check.
        File.Delete(Cfg);
        File.Delete(Scores);
        if (Directory.Exists(LangDir)) Directory.Delete(LangDir, true);
    }

    protected MainForm Start()
    {
        // Disposing the previous form before making a new one lets a test restart the program, for
        // example after writing the settings file.
        if (form != null) form.Dispose();
        form = new MainForm();
        form.Show();
        return form;
    }

    protected static void WriteLang(string file, string lang, string appl, string items)
    {
        Directory.CreateDirectory(LangDir);
        File.WriteAllText(Path.Combine(LangDir, file),
            "<language lang=\"" + lang + "\" appl=\"" + appl + "\">" + items + "</language>");
    }

    protected static T Get<T>(object o, string name)
    {
        return (T)FieldOf(o, name).GetValue(o);
    }

    protected static void Set(object o, string name, object value)
    {
        FieldOf(o, name).SetValue(o, value);
    }

    static FieldInfo FieldOf(object o, string name)
    {
        // Type.GetField does not return private fields declared on base classes, so the loop
        // climbs the hierarchy until one matches.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (f != null) return f;
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    protected static object Call(object o, string name, params object[] args)
    {
        // Only the runtime type is searched, but protected members inherited from Control, such as
        // OnKeyDown, are still found.
        MethodInfo m = o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        return m.Invoke(o, args);
    }

    /// <summary>
    /// Handlers take a sender and EventArgs; the sender passed is null.
    /// </summary>
    protected static void Tick(object o, string handler) { Call(o, handler, null, EventArgs.Empty); }

    protected static void Key(Control c, Keys key) { Call(c, "OnKeyDown", new KeyEventArgs(key)); }

    protected static void Mouse(Control c, string handler, int x, int y)
    {
        Call(c, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    protected static MenuItem Item(Menu menu, string text)
    {
        foreach (MenuItem m in menu.MenuItems)
        {
            if (m.Text == text) return m;
            // The search is depth-first: a submenu is searched before later siblings, and the
            // first item whose text matches wins.
            MenuItem sub = Item(m, text);
            if (sub != null) return sub;
        }
        return null;
    }

    /// <summary>
    /// A text that no item has makes Item return null, so the click throws NullReferenceException.
    /// </summary>
    protected void Menu(string text) { Item(form.Menu, text).PerformClick(); }

    protected int Screen { get { return Get<int>(form, "CurrentControl"); } }

    protected NSGameField Field { get { return Get<NSGameField>(form, "nsGameField"); } }

    protected ArrayList Cards { get { return Get<ArrayList>(Field, "cardsArray"); } }

    /// <summary>From the About screen of a new start to the list, and Start on the selected mode.</summary>
    protected void StartGame()
    {
        Start();
        Menu("OK");
        Menu("Start");
    }

    protected void ClickCard(NSGameField.Card c)
    {
        // Clicks the centre of the card: a destRect at X 10 with Width 40 gives x 30.
        Mouse(Field, "OnMouseDown", c.destRect.X + c.destRect.Width / 2, c.destRect.Y + c.destRect.Height / 2);
    }

    /// <summary>The first click shows the cards; eight ticks of the countdown turn them down.</summary>
    protected void OpenAndCountDown()
    {
        ClickCard((NSGameField.Card)Cards[0]);
        for (int i = 0; i < 8; i++) Tick(Field, "OnTick");
    }
}
