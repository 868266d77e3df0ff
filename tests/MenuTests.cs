/*
 * Checks the single-player menu, shop, gallery and tutorial jobs: each test hands Proc.Run a data
 * folder and a list of text commands, then matches the text it returns. The assertions search
 * printed markers such as "panels: ", "level: ", "(sound) " and the "name = value" replies to get
 * commands. Count and regular expressions pull repeated values out in the order the commands
 * produced them. Tests that call Proc.Run twice on one folder check what the first run left in
 * that folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The menu jobs of one player with no server, through the start program.</summary>
public class MenuTests
{
    /// <summary>
    /// Counts non-overlapping literal hits. Regex.Escape stops the brackets in text such as
    /// "(sound) fxBomb" from being read as pattern syntax.
    /// </summary>
    static int Count(string output, string text)
    {
        return Regex.Matches(output, Regex.Escape(text)).Count;
    }

    [Fact]
    public void StartOpensNamePanelFirstThenMenuWithSavedProfile()
    {
        string folder = Proc.NewFolder();
        // The folder is new, so the name panel is expected first; the nickname and a score of 42
        // are stored during this run.
        string first = Proc.Run(folder, "show", "GameManager.OnNickEditEnd Ann", "ZPlayerPrefs.SetInt score 42");
        Assert.Contains("panels: NamePanel", first);

        // On the same folder, with a name now saved, the test expects the menu at once, showing
        // that name and the score.
        string second = Proc.Run(folder, "show");
        Assert.Contains("panels: MenuPanel", second);
        Assert.Contains("PlayerName: [Ann]", second);
        Assert.Contains("scoreText: 42", second);
    }

    [Fact]
    public void NicknameIsTrimmedCutAndFallsBackToDeviceModel()
    {
        string folder = Proc.NewFolder();
        string output = Proc.Run(folder,
            "GameManager.OnNickChange  *'Bartholomew the Great*' ", "get GameManager.PlayerName",
            "GameManager.OnNickChange ***", "get GameManager.PlayerName");
        // Leading spaces are dropped and the name is cut to 13 characters: "Bartholomew t" is 11
        // letters, a space and a t.
        Assert.Contains("GameManager.PlayerName = [Bartholomew t]", output);
        // The second nickname is expected to fall back to the device model, cut to 13 characters
        // the same way; Mathf.Min keeps Substring inside a model name that is shorter than 13.
        string device = SystemInfo.deviceModel.Substring(0, Mathf.Min(13, SystemInfo.deviceModel.Length));
        Assert.Contains("GameManager.PlayerName = [" + device + "]", output);
    }

    [Fact]
    public void EndingTheNameEditOpensTheTutorial()
    {
        string output = Proc.Run(Proc.NewFolder(), "GameManager.OnNickEditEnd *' Annabelle-Lee-Smith '*", "show", "click SkipButton", "show");
        Assert.Contains("panels: GamePanel, TutorialPanel", output);
        Assert.Contains("PlayerTutor", output);
        // Only the text after the last "level: " is checked, which is the show after SkipButton.
        // The "\n" after MenuPanel makes sure no other panel is listed with it, and
        // "Annabelle-Lee" is the first 13 characters once the outer spaces are trimmed.
        string menu = output.Substring(output.LastIndexOf("level: "));
        Assert.Contains("panels: MenuPanel\n", menu);
        Assert.Contains("objects: PlayerMenu, CamMenu", menu);
        Assert.Contains("PlayerName: [Annabelle-Lee]", menu);
    }

    [Fact]
    public void TutorialCanvasPaintsWithEveryToolAndUndoes()
    {
        string output = Proc.Run(Proc.NewFolder(), "GameManager.BTNameF",
            "press", "wait 1", "release", "get DrawLocal.textureNew",
            "set DrawLocal.Type Box", "look 3 0", "press", "wait 1", "look 10 8", "wait 0.2", "release", "get DrawLocal.textureNew",
            "DrawLocal.Undo", "get DrawLocal.textureNew", "DrawLocal.Redo", "get DrawLocal.textureNew",
            "set DrawLocal.Type Eraser", "press", "wait 1", "release", "get DrawLocal.textureNew",
            "look -20 -15", "set DrawLocal.Type Fill", "press", "wait 1", "release", "get DrawLocal.textureNew",
            "DrawLocal.Bomb", "get DrawLocal.textureNew",
            "look 7 7", "set DrawLocal.Type Line", "press", "wait 1", "look 10 10", "wait 0.2", "release", "get DrawLocal.textureNew",
            "DrawLocal.Bomb", "look -10 -10", "press", "wait 1", "look 20 0", "look -10 10", "wait 0.2", "release", "get DrawLocal.textureNew",
            "set DrawLocal.Type Circle", "press", "wait 1", "look -10 -10", "wait 0.2", "release", "get DrawLocal.textureNew",
            "DrawLocal.ResetImage", "get DrawLocal.textureNew", "set DrawLocal.Type Bomb", "press", "wait 1", "release",
            "set DrawLocal.Type Voiting", "set DrawLocal.canVote true", "press", "wait 1", "release", "get DrawLocal.canVote");
        // There is one count per "get DrawLocal.textureNew", in command order. A 48x48 canvas has
        // 2304 pixels, so a fill above 1500 covers most of it.
        string[] sizes = Regex.Matches(output, @"textureNew = 48x48 non-white (\d+)").Select(m => m.Groups[1].Value).ToArray();
        // A single press and release with the starting tool marks 4 pixels.
        Assert.Equal("4", sizes[0]);
        int box = int.Parse(sizes[1]);
        Assert.True(box > 20, output);
        // Undo returns to the 4-pixel dot, and Redo must bring back exactly the box count.
        Assert.Equal("4", sizes[2]);
        Assert.Equal(sizes[1], sizes[3]);
        Assert.True(int.Parse(sizes[4]) < box);
        // The fill, started after looking away, must cover most of the canvas, and the Bomb after
        // it must clear the canvas to 0.
        Assert.True(int.Parse(sizes[5]) > 1500, output);
        Assert.Equal("0", sizes[6]);
        Assert.True(int.Parse(sizes[7]) > 4, output);
        // The second line starts elsewhere and detours through (20, 0), but its net move after the
        // press is (10, 10), the same as the first line's. The test expects the same count for
        // both, then a larger one for the circle and 0 after ResetImage.
        Assert.Equal(sizes[7], sizes[8]);
        Assert.True(int.Parse(sizes[9]) > int.Parse(sizes[8]), output);
        Assert.Equal("0", sizes[10]);
        Assert.Contains("(sound) fxFill", output);
        // There are three bomb sounds: the two DrawLocal.Bomb calls and the press with Type set to
        // Bomb.
        Assert.Equal(3, Count(output, "(sound) fxBomb"));
        Assert.Contains("DrawLocal.canVote = True", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void TutorialUndoKeepsAtMostThirteenSnapshots()
    {
        // Fifteen resets are followed by twenty undos.
        string[] commands = Enumerable.Repeat("DrawLocal.ResetImage", 15).Concat(Enumerable.Repeat("DrawLocal.Undo", 20)).ToArray();
        string output = Proc.Run(Proc.NewFolder(), new[] { "GameManager.BTNameF" }.Concat(commands).ToArray());
        // Only 12 undos are expected to sound, the steps back between 13 kept snapshots; the other
        // 8 undos make no sound.
        Assert.Equal(12, Count(output, "(sound) fxUndoRedo"));
    }

    [Fact]
    public void LanguageSwitchesEveryTextAndIsKept()
    {
        string folder = Proc.NewFolder();
        // After NextLanguage the menu texts are expected in Russian.
        string output = Proc.Run(folder, "GameManager.BTNameF", "GameManager.BTControllClose", "GameManager.NextLanguage", "show");
        Assert.Contains("tStart: Играть", output);
        Assert.Contains("tMyGallery: Моя галерея", output);
        // A later run keeps the chosen language, and PreviousLanguage returns it to English.
        Assert.Contains("tStart: Играть", Proc.Run(folder, "show"));
        Assert.Contains("tStart: Play", Proc.Run(folder, "GameManager.PreviousLanguage", "show"));
    }

    [Fact]
    public void OptionsAreSavedAndPanelsSwitch()
    {
        string folder = Proc.NewFolder();
        // The volume, sensitivity and speed values set here are read back by the second run below.
        string output = Proc.Run(folder, "GameManager.BTNameF", "GameManager.BTOptions", "show",
            "GameManager.SetMasterVolume 0.8", "GameManager.setTSens 0.3", "GameManager.setTSpeed 2",
            "GameManager.BTBackToMenu", "GameManager.BTControllOpen", "show", "GameManager.BTControllClose", "show",
            "GameManager.BTLink", "GameManager.BTExit", "show");
        Assert.Contains("panels: OptionsPanel", output);
        Assert.DoesNotContain("EscButton", output);
        Assert.Contains("panels: ControllPanel", output);
        Assert.Contains("(open url) ", output);
        // The test expects all three shows in level Menu. BTLink leaves an "(open url) " line, the
        // text the stub's OpenURL prints.
        Assert.Equal(3, Count(output, "level: Menu"));

        // A new run on the same folder must show the three saved values.
        string again = Proc.Run(folder, "GameManager.BTOptions", "show");
        Assert.Contains("Volume: 0.8", again);
        Assert.Contains("tSensSlider: 0.3", again);
        Assert.Contains("tSpeedSlider: 2", again);
    }

    [Fact]
    public void ShopBuysOnlyWithEnoughDiamondsAndKeepsTheSkin()
    {
        string folder = Proc.NewFolder();
        // The player starts with no diamonds, so the first BuySkin leaves "0". With 12 diamonds
        // set, buying the skin priced 5 leaves 7.
        string output = Proc.Run(folder, "GameManager.BTShop", "show", "GameManager.NextSkin", "show",
            "GameManager.BuySkin", "wait 0.3", "get GameManager.DiamondsText", "get GameManager.skinIndex",
            "ZPlayerPrefs.SetInt diamond 12", "GameManager.BuySkin", "show");
        Assert.Contains("objects: PlayerMenu, CamMenu, playerMenu, buttonSelect", output);
        Assert.Contains("skinName: Ninja", output);
        Assert.Contains("Text: 5", output);
        Assert.Contains("GameManager.DiamondsText = \"0\"", output);
        Assert.Contains("(sound) fxShop", output);
        Assert.Contains("DiamondsTextM: 7", output);

        // In the next run the bought skin is still listed with its select button, and going back
        // one skin then selecting it gives index 0.
        string again = Proc.Run(folder, "GameManager.BTShop", "show", "GameManager.PreviousSkin", "GameManager.SelectSkin", "get GameManager.skinIndex");
        Assert.Contains("skinName: Ninja", again);
        Assert.Contains("buttonSelect", again);
        Assert.Contains("GameManager.skinIndex = 0", again);
    }

    [Fact]
    public void GalleryShowsThemeAndCoinsFromFileNamesAndDeletes()
    {
        string folder = Proc.NewFolder();
        Texture2D picture = new Texture2D(48, 48, TextureFormat.RGB24, false);
        // The gallery is expected to take a theme and a coin count from each name's numbers. The
        // name holding 3 shows coin images 0 to 2, and the one holding 15 reaches at least
        // CoinsGallery11.
        File.WriteAllBytes(Path.Combine(folder, "scr-5-3-2026-12-18_10-00-00.png"), picture.EncodeToPNG());
        File.WriteAllBytes(Path.Combine(folder, "scr-17-15-2026-12-18_11-00-00.png"), picture.EncodeToPNG());
        string output = Proc.Run(folder, "GameManager.BTNameF", "GameManager.BTControllClose", "GameManager.BTGallery", "show",
            "GameManager.NextPics", "show", "GameManager.BTTrash", "GameManager.BTTrashEsk", "GameManager.BTTrash",
            "GameManager.BTDelete", "show", "GameManager.BTTrash", "GameManager.BTBackFromGallery", "show");
        // Splitting on "level: " puts the four shows in order in shows[1] to shows[4]; shows[0] is
        // whatever came before the first.
        string[] shows = output.Split("level: ");
        // The test does not fix which picture opens first, so it takes each theme from whichever
        // of the first two shows holds it.
        string hat = shows[1].Contains("ThemeGallery: hat") ? shows[1] : shows[2];
        string sun = shows[1].Contains("ThemeGallery: sun") ? shows[1] : shows[2];
        Assert.Contains("CoinsGallery11", hat);
        Assert.Contains("images: CoinsGallery0, CoinsGallery1, CoinsGallery2\n", sun);
        // The plane shows the 48x48 picture, then the trash state after the delete, then nothing
        // once back in the menu, and one PNG file is left.
        Assert.Contains("canvas GalleryPlane: 48x48", shows[2]);
        Assert.Contains("canvas GalleryPlane: trash", shows[3]);
        Assert.DoesNotContain("canvas GalleryPlane", shows[4]);
        Assert.Single(Directory.GetFiles(folder, "*.png"));
        Assert.DoesNotContain("command failed", output);
    }

    [Fact]
    public void LoadingShowsTheConnectionStateAndTheGalleryPlaneIsFoundAgainAfterLeaving()
    {
        string folder = Proc.NewFolder();
        File.WriteAllBytes(Path.Combine(folder, "scr-5-3-2026-12-18_10-00-00.png"), new Texture2D(48, 48).EncodeToPNG());
        string output = Proc.Run(folder, "set MenuManager.Loading true", "show", "MenuManager.Play", "wait 0.5",
            "GameManager.BTGallery", "show");
        // With Loading on, the show reports the connection state text.
        Assert.Contains("LoadingText: PeerCreated", output);
        string[] shows = output.Split("level: ");
        // shows[2] is the gallery opened after Play. It must be in level AfterGame, and its plane
        // must still be found and show the 48x48 picture.
        Assert.StartsWith("AfterGame", shows[2]);
        Assert.Contains("canvas GalleryPlane: 48x48", shows[2]);
    }

    [Fact]
    public void DraggingTurnsTheMenuModel()
    {
        string output = Proc.Run(Proc.NewFolder(), "get Look.transform", "press", "look 20 0", "look 20 0", "release", "get Look.transform");
        // The angles appear as Vector3 text with one decimal. There is no turn before the drag and
        // some turn after it.
        string[] angles = Regex.Matches(output, @"angles \((.*)\)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal("0.0, 0.0, 0.0", angles[0]);
        Assert.NotEqual(angles[0], angles[1]);
    }
}
