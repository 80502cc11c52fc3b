/*
 * Checks single rules directly, calling methods through public members or reflection rather than
 * playing a whole game. The rules covered are high score ordering and storage, how a miss changes
 * card scores, the game-over bonus, key frame movement, code digit wrapping, language discovery,
 * settings persistence and list bounds.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelteVia;
using Xunit;
using ZalviMex;

/// <summary>The rules that play rests on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// Builds an entry with only HighScore set, which is all the comparer reads.
    /// </summary>
    static TallaTix.HSElement Entry(string score)
    {
        TallaTix.HSElement e = new TallaTix.HSElement();
        e.HighScore = score;
        return e;
    }

    [Fact]
    public void HighScoresSortHigherFirstAndPlaceholdersLast()
    {
        ArrayList list = new ArrayList { Entry("-"), Entry("95"), Entry("120"), Entry("-"), Entry("5") };
        list.Sort(new TallaTix.HighScoreComparer());
        // The order is numeric, not textual, so 120 comes before 95, and the "-" placeholders sort
        // last.
        Assert.Equal(new[] { "120", "95", "5", "-", "-" }, list.Cast<TallaTix.HSElement>().Select(e => e.HighScore));
    }

    [Fact]
    public void TableKeepsTenPerLevelInOrderAndDropsTheLowest()
    {
        // Ten normal entries scoring 1000 down to 100, each with 20 cards in 01:00.
        string[] normal = Enumerable.Range(1, 10).Select(i => (1100 - i * 100) + " 20 01:00").ToArray();
        // The file holds three blocks of ten lines, one block per level in the order 0, 1, 2, and
        // "-" marks an empty slot.
        File.WriteAllLines(Scores, Enumerable.Repeat("-", 10).Concat(normal).Concat(Enumerable.Repeat("-", 10)));
        TallaTix table = new TallaTix();
        // 50 is below all ten normal scores, so it is dropped and the normal block stays
        // unchanged, while the empty slots are rewritten as "- - --:--".
        table.SetAndShow(1, "50", "30", "02:00");
        string[] lines = File.ReadAllLines(Scores);
        Assert.Equal(30, lines.Length);
        Assert.Equal(normal, lines.Skip(10).Take(10));
        Assert.All(lines.Take(10).Concat(lines.Skip(20)), l => Assert.Equal("- - --:--", l));

        table.SetAndShow(1, "550", "12", "00:40");
        lines = File.ReadAllLines(Scores);
        // 550 lands after 600 at index 15, pushing 500 to 200 down one place and dropping 100, so
        // 200 ends at index 19.
        Assert.Equal("550 12 00:40", lines[15]);
        Assert.Equal("200 20 01:00", lines[19]);

        // The "- - --:--" lines written above read back as free slots.
        table.SetAndShow(2, "10", "5", "00:20");
        lines = File.ReadAllLines(Scores);
        // The level 2 block starts at index 20, and its first free slot takes the score.
        Assert.Equal("10 5 00:20", lines[20]);
        Assert.Equal("- - --:--", lines[21]);
    }

    [Fact]
    public void MissHalvesBothScoresWithItsSteps()
    {
        StartGame();
        NSGameField.Card a = (NSGameField.Card)Cards[0], b = (NSGameField.Card)Cards[1];
        // Each pair is the score set on both cards before the miss and the score both must hold
        // after it.
        int[][] steps = { new[] { 1000, 500 }, new[] { 125, 80 }, new[] { 9, 1 }, new[] { 1, 1 } };
        foreach (int[] step in steps)
        {
            // Both cards are forced open, so OnFalseOpen treats them as the mismatched pair.
            a.state = b.state = NSGameField.Card.States.Open;
            a.Score = b.Score = step[0];
            Tick(Field, "OnFalseOpen");
            Assert.Equal(step[1], a.Score);
            Assert.Equal(step[1], b.Score);
            Assert.Equal(NSGameField.Card.States.Closed, a.state);
        }
    }

    [Fact]
    public void GameOverAddsTimeBonusByLevelAndFormatsTime()
    {
        StartGame();
        GameOverArgs last = null;
        Field.OnGameOverEvent += (s, e) => last = e;
        int[] bonus = { 1840, 4610, 8300 };
        for (int level = 0; level < 3; level++)
        {
            Field.Init(level);
            // With the duration fixed at 65 seconds, the time shows as 01:05 and the bonus varies
            // only with the level.
            Set(Field, "gameDurationSeconds", 65);
            // GameOver receives the score earned from the cards, and the event reports that score
            // plus the level's bonus.
            Call(Field, "GameOver", 1000);
            Assert.Equal(level, last.GameType);
            Assert.Equal(1000 + bonus[level], last.Score);
            Assert.Equal("01:05", last.GameTime);
        }
    }

    [Fact]
    public void KeyFrameWrapsOnBothAxes()
    {
        StartGame();
        OpenAndCountDown();
        Key(Field, Keys.D);
        // Columns of three: left from card 0 wraps to the last column, up to the bottom row,
        // and down from the bottom row back to the top of the same column.
        Keys[] keys = { Keys.Left, Keys.Up, Keys.Down, Keys.W, Keys.S, Keys.A };
        // W, S and A repeat Up, Down and Left: from 9, W wraps up to 11, S wraps down to 9, and A
        // moves left to 6.
        int[] expected = { 9, 11, 9, 11, 9, 6 };
        for (int i = 0; i < keys.Length; i++)
        {
            Key(Field, keys[i]);
            Assert.Equal(expected[i], Get<int>(Field, "CurrentKeySelected"));
        }
    }

    [Fact]
    public void CodeDigitsAndSelectionWrap()
    {
        Start();
        Menu("Register");
        NSRegCode code = Get<NSRegCode>(Get<NSAbout>(form, "nsAbout"), "UCregCode");
        // Down and Up wrap a digit between 0 and 9. Left from the first digit wraps the selection
        // to the last digit, where W raises it to 1; Right then wraps back to the first digit,
        // where S lowers 0 to 9.
        Key(code, Keys.Down);
        Assert.Equal("0000", code.Text);
        Key(code, Keys.Down);
        Assert.Equal("9000", code.Text);
        Key(code, Keys.Up);
        Assert.Equal("0000", code.Text);
        Key(code, Keys.Left);
        Key(code, Keys.W);
        Assert.Equal("0001", code.Text);
        Key(code, Keys.Right);
        Key(code, Keys.S);
        Assert.Equal("9001", code.Text);
    }

    [Fact]
    public void LanguagesListOnlyThisProgramsOtherLanguages()
    {
        // A second English file for this program and a file for another program are both left out
        // of the list.
        WriteLang("english2.xml", "English", "meltevia", "<ok>Fine</ok>");
        WriteLang("suomi.xml", "Suomi", "otherapp", "<ok>Hyvä</ok>");
        Start();
        Assert.Equal(new[] { "English" }, MultiLang.AvailableLanguages());
        // The built-in English text is returned, not Fine from english2.xml.
        Assert.Equal("OK", MultiLang.LangItem("ok"));
        // An unknown tag returns "".
        Assert.Equal("", MultiLang.LangItem("no_such_tag"));
        // Setting a language that is not listed fails and keeps the current one.
        Assert.False(MultiLang.SetLanguage("Suomi"));
        Assert.Equal("English", MultiLang.GetLanguage());
    }

    [Fact]
    public void OptionsAreReadBackByTheNextRun()
    {
        // Clean has removed the file, so a missing key reads as "" and as 0.
        NSOptions.Init("nspairs.cfg");
        Assert.Equal("", NSOptions.getStrValue("language"));
        Assert.Equal(0, NSOptions.getIntValue("gamemode"));
        NSOptions.setStrValue("language", "Deutsch");
        NSOptions.setIntValue("gamemode", 2);
        // Calling Init again clears memory and rereads the file the setters wrote, as the next run
        // would.
        NSOptions.Init("nspairs.cfg");
        Assert.Equal("Deutsch", NSOptions.getStrValue("language"));
        Assert.Equal(2, NSOptions.getIntValue("gamemode"));
    }

    [Fact]
    public void ListIgnoresOutOfRangeItem()
    {
        Start();
        NSList list = Get<NSList>(form, "nsList");
        list.setCurrentItem(1);
        // With three modes, only 0 to 2 are accepted, so 3 and -1 leave the selection at 1.
        list.setCurrentItem(3);
        list.setCurrentItem(-1);
        Assert.Equal(1, list.getCurrentItem());
    }
}
