/*
 * Each test starts the form fresh and performs one player action through menus, keys, mouse or
 * timer ticks. It then checks the screen shown, the controls' state and the lines saved to the
 * settings or score files. A restart within a test calls Start again, which replaces the form, so
 * settings written to the file take effect on the next start.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelteVia;
using Xunit;
using ZalviMex;
using Screens = MelteVia.MainForm.NSControls;

/// <summary>One test for each thing a player does, from the program's start.</summary>
public class PlayerTests : GameTest
{
    [Fact]
    public void StartOpensAboutOfUnregisteredCopyAndSavesEnglish()
    {
        Start();
        NSAbout about = Get<NSAbout>(form, "nsAbout");
        Assert.Equal("NS Pairs 1.01", form.Text);
        Assert.Equal(Screens.About, Screen);
        Assert.Same(about.LocalMenu, form.Menu);
        Assert.False(about.Registered);
        Label reg = Get<Label>(about, "RegLabel");
        Assert.Equal("Unregistered", reg.Text);
        Assert.Equal(Color.Red, reg.ForeColor);
        // With no settings file at start, a language=English line is already written by the time
        // the About screen shows.
        Assert.Contains("language=English", File.ReadAllLines(Cfg));
    }

    [Fact]
    public void AboutOkLeadsToListAndAboutReturnsThere()
    {
        Start();
        Menu("OK");
        Assert.Equal(Screens.List, Screen);
        Menu("About/Register");
        Assert.Equal(Screens.About, Screen);
        Menu("OK");
        Assert.Equal(Screens.List, Screen);
    }

    [Fact]
    public void WrongCodeIsRefusedAndCancelReturnsToAbout()
    {
        Start();
        NSAbout about = Get<NSAbout>(form, "nsAbout");
        Menu("Register");
        NSRegCode code = Get<NSRegCode>(about, "UCregCode");
        Assert.True(code.Visible);
        // A press near the left edge of the code control changes the code to 1000 before OK
        // submits it.
        Mouse(code, "OnMouseDown", 10, 10);
        Assert.Equal("1000", code.Text);
        Menu("OK");
        Label auth = Get<Label>(about, "AuthLabel");
        Assert.Equal("Failed to authorize, try again", auth.Text);
        Assert.Equal(Color.Red, auth.ForeColor);
        // A refused code is reset to 0000.
        Assert.Equal("0000", code.Text);
        Assert.False(about.Registered);
        Menu("Cancel");
        Assert.Same(about.LocalMenu, form.Menu);
        Assert.False(code.Visible);
    }

    [Fact]
    public void DownMovesSelectionAndSavedModeIsPreselected()
    {
        Start();
        Menu("OK");
        NSList list = Get<NSList>(form, "nsList");
        Assert.Equal(0, list.getCurrentItem());
        Key(list, Keys.Down);
        Assert.Equal(1, list.getCurrentItem());

        // The file is written while the first form is up and read by the second Start, so the list
        // must preselect mode 2 from it.
        File.WriteAllText(Cfg, "language=English\ngamemode=2\n");
        Start();
        Assert.Equal(2, Get<NSList>(form, "nsList").getCurrentItem());
    }

    [Fact]
    public void ClickOnRowStartsThatGameAndStopReturns()
    {
        Start();
        Menu("OK");
        NSList list = Get<NSList>(form, "nsList");
        // The row height is read from the list itself, so the clicks land inside rows whatever the
        // list's size.
        int rowHeight = Get<int>(list, "eh");
        int[] cards = { 12, 20, 36 };
        // A press on the last row released just below it selects no row past the last.
        Mouse(list, "OnMouseDown", 50, 3 * rowHeight - 2);
        Mouse(list, "OnMouseUp", 50, 3 * rowHeight + 1);
        Assert.Equal(-1, list.getCurrentItem());
        Assert.Equal(Screens.List, Screen);
        for (int row = 0; row < 3; row++)
        {
            // Aims at the middle of the row: with a row height of 20, row 1 gives y 30.
            int y = row * rowHeight + rowHeight / 2;
            Mouse(list, "OnMouseDown", 50, y);
            Mouse(list, "OnMouseUp", 50, y);
            Assert.Equal(Screens.GameField, Screen);
            // Modes 0, 1 and 2 deal 12, 20 and 36 cards.
            Assert.Equal(cards[row], Cards.Count);
            // Choosing a row saves it as gamemode.
            Assert.Contains("gamemode=" + row, File.ReadAllLines(Cfg));
            Menu("Stop");
            Assert.Equal(Screens.List, Screen);
        }
    }

    [Fact]
    public void EasyGamePlayedByClicksEndsInHighScoreTable()
    {
        StartGame();
        OpenAndCountDown();
        Assert.All(Cards.Cast<NSGameField.Card>(), c => Assert.Equal(NSGameField.Card.States.Closed, c.state));
        // Thirty duration ticks make the elapsed time 00:30, which appears in the saved score
        // line.
        for (int s = 0; s < 30; s++) Tick(Field, "OnGameDuration");
        // Cards sharing an id form a pair. Clicking both and ticking OnCorrectOpen clears the
        // pair, and clearing the last pair ends the game.
        foreach (var pair in Cards.Cast<NSGameField.Card>().GroupBy(c => c.id))
        {
            ClickCard(pair.First());
            ClickCard(pair.Last());
            Assert.Equal(NSGameField.Card.States.Open, pair.Last().state);
            Tick(Field, "OnCorrectOpen");
        }
        Assert.Equal(Screens.HighScore, Screen);
        // 12 cards of 1000 and the easy bonus 2 * 60 * 1000 / 30.
        Assert.Equal("16000 12 00:30", File.ReadAllLines(Scores)[0]);
        TallaTix table = Get<TallaTix>(form, "tallaTix");
        var easy = Get<System.Collections.ArrayList>(table, "easyScore");
        // The new entry is marked as selected in the easy list.
        Assert.True(((TallaTix.HSElement)easy[0]).selected);
    }

    [Fact]
    public void KeysMoveFrameTurnCardsAndBackspaceAbandons()
    {
        StartGame();
        // Enter acts like the first click and shows the cards. After the countdown, a second Enter
        // puts the key frame on card 0.
        Key(Field, Keys.Enter);
        for (int i = 0; i < 8; i++) Tick(Field, "OnTick");
        Key(Field, Keys.Enter);
        Assert.Equal(0, Get<int>(Field, "CurrentKeySelected"));
        // Four columns of three: right goes 0, 3, 6, 9 and wraps to 0.
        int[] right = { 3, 6, 9, 0 };
        foreach (int expected in right)
        {
            Key(Field, Keys.Right);
            Assert.Equal(expected, Get<int>(Field, "CurrentKeySelected"));
        }
        Assert.True(((NSGameField.Card)Cards[0]).keySelected);
        // Return turns the framed card over and counts one step.
        Key(Field, Keys.Return);
        Assert.Equal(NSGameField.Card.States.Open, ((NSGameField.Card)Cards[0]).state);
        Assert.Equal(1, Get<int>(Field, "steps"));
        // Backspace leaves for the list without saving a score.
        Key(Field, Keys.Back);
        Assert.Equal(Screens.List, Screen);
        Assert.False(File.Exists(Scores));
    }

    [Fact]
    public void HighScoreShowsNormalAndComboSwitchesLevel()
    {
        Start();
        Menu("OK");
        Menu("High score");
        Assert.Equal(Screens.HighScore, Screen);
        TallaTix table = Get<TallaTix>(form, "tallaTix");
        ComboBox combo = Get<ComboBox>(table, "scoreCombo");
        // Level 1, shown as Normal, is the default.
        Assert.Equal(1, Get<int>(table, "gameType"));
        Assert.Equal("Normal", combo.Text);
        // Setting SelectedIndex fires the combo's change handling, which updates gameType.
        combo.SelectedIndex = 2;
        Assert.Equal(2, Get<int>(table, "gameType"));
        Menu("OK");
        Assert.Equal(Screens.List, Screen);
        Menu("High score");
        // Reopening the screen puts the combo back on Normal.
        Assert.Equal("Normal", combo.Text);
    }

    [Fact]
    public void HelpAndLicensePagesAreReadWithFallbackToEnglish()
    {
        // The expected pages are the shipped English files with {SOFT} replaced by the title text.
        string help = File.ReadAllText(Path.Combine(Dir, "help", "english.html")).Replace("{SOFT}", "NS Pairs 1.01");
        string license = File.ReadAllText(Path.Combine(Dir, "license", "english.html")).Replace("{SOFT}", "NS Pairs 1.01");
        Start();
        Assert.Equal(help, Get<string>(form, "helpHtml"));
        Assert.Equal(license, Get<string>(form, "licenseHtml"));
        Menu("OK");
        Menu("Help/License");
        Assert.Equal(Screens.Help, Screen);
        Assert.Same(Get<NSHelp>(form, "nsHelp").LocalMenu, form.Menu);
        Menu("OK");
        Assert.Equal(Screens.List, Screen);

        // A Deutsch license is supplied but no Deutsch help page, so help falls back to English
        // while the license uses its own file.
        string own = Path.Combine(Dir, "license", "deutsch.htm");
        WriteLang("deutsch.xml", "Deutsch", "meltevia", "<ok>OK</ok>");
        File.WriteAllText(Cfg, "language=Deutsch\n");
        File.WriteAllText(own, "<p>{SOFT} Lizenz</p>");
        try
        {
            Start();
            Assert.Equal(help, Get<string>(form, "helpHtml"));
            Assert.Equal("<p>NS Pairs 1.01 Lizenz</p>", Get<string>(form, "licenseHtml"));
        }
        finally
        {
            // The file sits in the shipped license folder, which Clean does not touch, so it is
            // removed here even when an assertion fails.
            File.Delete(own);
        }
    }

    [Fact]
    public void ExitSavesSelectedMode()
    {
        Start();
        Menu("OK");
        // S moves the selection down like the Down key, to mode 1.
        Key(Get<NSList>(form, "nsList"), Keys.S);
        Menu("Exit");
        Assert.Contains("gamemode=1", File.ReadAllLines(Cfg));
    }

    [Fact]
    public void LanguageFileBesideProgramChangesTexts()
    {
        // appl must be meltevia for the file to count as one of this program's languages.
        WriteLang("deutsch.xml", "Deutsch", "meltevia", "<ok>Gut</ok><start>Los</start><menu>Menü</menu>");
        File.WriteAllText(Cfg, "language=Deutsch\n");
        Start();
        Assert.Equal("Deutsch", MultiLang.GetLanguage());
        // The built-in English comes first, followed by the languages found in the lang folder.
        Assert.Equal(new[] { "English", "Deutsch" }, MultiLang.AvailableLanguages());
        Menu("Gut");
        // After Gut is clicked, the menu shows the translated texts.
        Assert.Equal(new List<string> { "Los", "Menü" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToList());
    }
}
