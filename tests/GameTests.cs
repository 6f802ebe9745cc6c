using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Each test starts the player (stubs/Player) in a fresh working directory, types a script and reads the screens it prints.
public sealed class GameTests : IDisposable
{
    readonly string m_dir = Directory.CreateTempSubdirectory("dodge-").FullName;

    public void Dispose() { Directory.Delete(m_dir, true); }

    string Run(string script, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = m_dir, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        foreach (string a in args) psi.ArgumentList.Add(a);
        using Process p = Process.Start(psi);
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(script);
        p.StandardInput.Close();
        Assert.True(p.WaitForExit(120000));
        Assert.Equal("", error.Result);
        return output.Result;
    }

    // What each `show` printed, in order.
    static string[] Screens(string output) { return output.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray(); }
    static string[] Texts(string screen, string name) { return Regex.Matches(screen, "^ *" + name + " \"(.*)\"", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray(); }
    static string Text(string screen, string name) { return Texts(screen, name).FirstOrDefault(); }

    void Edit(string file, Action<JsonNode> change)
    {
        string path = Path.Combine(m_dir, file);
        JsonNode json = JsonNode.Parse(File.ReadAllText(path));
        change(json);
        File.WriteAllText(path, json.ToJsonString());
    }

    static string Keys(string s) { return string.Concat(s.Select(c => "click CKeyboard.onKeyInput " + c + "\n")); }
    static readonly string SignUp = Keys("alice") + "click CAuthing.onSelectBox 1\n" + Keys("pw12") + "click CAuthing.onSelectBox 2\n" + Keys("aly") + "click CAuthing.onSighUp\nwait 0.1\n";
    const string LogIn = "click CAuthing.onLogin\nwait 0.1\n";
    // A later start finds the id but not the password, which is typed again.
    static readonly string Relogin = "click CAuthing.onSelectBox 1\n" + Keys("pw12") + LogIn;
    const string Start = "click CMainNetwork.SetStartPlay\nclick CTutorial.SetCloseTutorial 0\n";
    const string Round = "click CMainNetwork.SetStartPlay\nwait 15\nshow\n";
    const string Ranking = "click CRankingScroll.onShow true\nwait 0.1\nshow\nclick CRankingScroll.onShow false\n";
    static readonly string NineRounds = Start + "wait 15\nshow\n" + string.Concat(Enumerable.Repeat(Round, 8));

    [Fact]
    public void SignUpCreatesTheAccountAndOpensTheFilledLoginBox()
    {
        string[] screens = Screens(Run("show\n" + SignUp + "show\n"));
        Assert.Contains("SignUpBox", screens[0]);
        Assert.Equal("enter id", Text(screens[0], "Hint"));
        Assert.DoesNotContain("SignUpBox", screens[1]);
        Assert.Contains("LoginBox", screens[1]);
        Assert.Equal(new[] { "alice", "pw12" }, Texts(screens[1], "Input"));
        Assert.DoesNotContain("pw12", File.ReadAllText(Path.Combine(m_dir, "PlayerPrefs.json")));
    }

    [Fact]
    public void SignUpWarnsOfShortFieldsAndRefusesATakenId()
    {
        string[] screens = Screens(Run("click CAuthing.onSighUp\nshow\n" + Keys("alice") + "click CAuthing.onSighUp\nshow\n"
            + "click CAuthing.onSelectBox 1\n" + Keys("pw12") + "click CAuthing.onSighUp\nshow\n"
            + "click CAuthing.onSelectBox 0\n" + Keys("demouser") + "click CAuthing.onSelectBox 2\n" + Keys("aly") + "click CAuthing.onSighUp\nwait 0.1\nshow\n"));
        Assert.Equal(new[] { "id is too short\\nmore 5 letters", "password is too short\\nmore 4 letters", "nickname is too short\\nmore 3 letters", "This id is already in use." },
            screens.Select(s => Text(s, "Warning")));
        Assert.Contains("SignUpBox", screens[3]);
    }

    [Fact]
    public void LogInReachesTheLobbyAndASecondStartOpensTheFilledLoginBox()
    {
        string screen = Screens(Run(SignUp + LogIn + "show\n"))[0];
        Assert.Contains("Lobby", screen);
        Assert.DoesNotContain("AuthBox", screen);
        Assert.Equal("aly", Text(screen, "PlayerName"));
        Assert.DoesNotContain("pw12", File.ReadAllText(Path.Combine(m_dir, "PlayerPrefs.json")));
        string[] screens = Screens(Run("wait 0.1\nshow\n" + Relogin + "show\n"));
        Assert.Contains("LoginBox", screens[0]);
        Assert.Equal(new[] { "alice", "" }, Texts(screens[0], "Input"));
        Assert.Contains("Lobby", screens[1]);
    }

    [Fact]
    public void LogInRefusesAWrongPasswordAndResetsANewSeasonOnce()
    {
        string screen = Screens(Run(SignUp + "click CAuthing.onSelectBox 1\n" + Keys("bad") + LogIn + "show\n"))[0];
        Assert.Equal("Wrong id or password.", Text(screen, "Warning"));
        Assert.DoesNotContain("Lobby", screen);

        Run(Relogin + Start + "wait 15\n");
        Edit("ncmb.json", json => json["ServerData"][0]["VersionIndex"] = 2);
        string[] screens = Screens(Run(Relogin + "show\n" + Round));
        Assert.Equal("", Text(screens[0], "Record"));
        string score = Text(screens[1], "Score");
        screen = Screens(Run(Relogin + Ranking))[0];
        Assert.Equal(score, Text(screen, "MyHistory"));
    }

    [Fact]
    public void KeyboardTypesUpperCaseBackspacesAndStopsAtFifteenLetters()
    {
        string[] screens = Screens(Run("click CKeyboard.onUpper\nshow\n" + Keys("ab") + "click CKeyboard.onUpper\n" + Keys("c")
            + "click CKeyboard.onBackspace\nclick CKeyboard.onBackspaceUp\nclick CAuthing.onSelectBox 0\n" + Keys("d") + "show\n"
            + Keys("efghijklmnopqrst") + "show\nclick CKeyboard.onBackspace\nwait 1\nclick CKeyboard.onBackspaceUp\nshow\n"));
        Assert.Equal("QWERTYUIOPASDFGHJKLZXCVBNM", string.Concat(Texts(screens[0], "Label").Skip(10)));
        Assert.Matches("\n +Upper\n", screens[0]);
        Assert.Equal("ABd", Texts(screens[1], "Input")[0]);
        Assert.Equal("ABdefghijklmnop", Texts(screens[2], "Input")[0]);
        Assert.InRange(Texts(screens[3], "Input")[0].Length, 1, 12);
    }

    [Fact]
    public void ARoundCountsDownScoresFollowsTheDragAndEndsInGameOver()
    {
        string[] screens = Screens(Run(SignUp + LogIn + "click CMainNetwork.SetStartPlay\nshow\nclick CTutorial.SetCloseTutorial 0\n"
            + string.Concat(Enumerable.Repeat("wait 1\nshow\n", 3)) + "wait 1\nmouse 60 80\nwait 0.2\nshow\n" + string.Concat(Enumerable.Repeat("wait 1\nshow\n", 15))));
        Assert.Contains("Tutorial", screens[0]);
        Assert.Equal(new[] { "3", "2", "1", "GO", "" }, screens.Take(5).Select(s => Text(s, "Countdown")));
        Assert.Contains("Player @60,80", screens[4]);
        Assert.True(int.Parse(Text(screens[4], "Score")) > 0);
        Assert.Contains(screens, s => Text(s, "Countdown") == "GAME OVER");
        string last = screens.Last();
        Assert.Contains("Lobby", last);
        Assert.Equal(Text(last, "Score") + "(" + Text(last, "Score") + ")", Text(last, "Record"));
    }

    [Fact]
    public void LosingFocusEndsARoundUnsavedAndAnImmortalPlayerIgnoresHits()
    {
        string[] screens = Screens(Run(SignUp + LogIn + Start + "wait 4.1\nfocus false\nshow\nwait 3\nshow\n"));
        Assert.Equal("GAME OVER", Text(screens[0], "Countdown"));
        Assert.Contains("Lobby", screens[1]);
        Assert.Equal("", Text(screens[1], "Record"));
        string screen = Screens(Run(Relogin + "click CMainNetwork.SetStartPlay\nwait 20\nfocus false\nshow\n", "m_isImmortal=true"))[0];
        Assert.Equal("", Text(screen, "Countdown"));
        Assert.Contains("Player @", screen);
        Assert.True(int.Parse(Text(screen, "Score")) >= 150);
    }

    [Fact]
    public void ItemsFollowTheRegenRules()
    {
        string screen = Screens(Run(string.Concat(new[] { 0, 3, 0, 3, 2, 2, 4, 4, 1, 1, 2 }.Select(i => "click CItemRegen.RecvRegenItem " + i + " 100 100\n")) + "show\n"))[0];
        Assert.Equal(new[] { "reflect", "coin", "slow", "slow", "darkness", "slow", "superslow", "slow", "slow", "slow", "slow" },
            Regex.Matches(screen, @"^ +\d+(\w+) @100,100$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void PickedItemsGiveBonusShieldDarknessAndSlowness()
    {
        string[] screens = Screens(Run(SignUp + LogIn + Start + "wait 4.1\nclick CItemRegen.SetRegenStop\nclick CItemRegen.RecvRegenItem 3 0 0\nwait 0.05\nshow\n"
            + "click CItemRegen.RecvRegenItem 0 0 0\nshow\nclick CPlayerNetwork.SetPlayerTriggerBullet 0\nshow\n"
            + "click CItemRegen.RecvRegenItem 2 0 0\nwait 0.5\nshow\nwait 4.5\nshow\nclick CItemRegen.RecvRegenItem 1 0 0\nshow\nwait 5.2\nshow\n", "m_isImmortal=true"));
        Assert.InRange(int.Parse(Text(screens[0], "Score")), 30, 35);
        Assert.Matches("Player @0,0\n +Shield\n", screens[1]);
        Assert.Matches("Player @0,0\n +Bomb\n", screens[2]);
        Assert.Equal("", Text(screens[2], "Countdown"));
        Assert.Equal("3", Text(screens[3], "Timer"));
        Assert.DoesNotContain("Darkness", screens[4]);
        Assert.Equal("4", Text(screens[5], "BuffTimer"));
        Assert.Contains("MousePointer", screens[5]);
        Assert.Equal("", Text(screens[6], "BuffTimer"));

        // A reflected attack turns towards the mirror of its start across the hit point, not back the way it came.
        screens = Screens(Run(Relogin + Start + "wait 4.1\nclick CMainNetwork.SetStopGameServer\nclick CMainNetwork.RecvAttack -100 200\n"
            + "click CMainNetwork.RecvSetAttackReflect 150 33\nshow\nshow\n", "m_isImmortal=true"));
        int[] ys = screens.Select(s => int.Parse(Regex.Match(s, @"CreatureAttack @-?\d+,(-?\d+)").Groups[1].Value)).ToArray();
        Assert.True(ys[1] > ys[0]);
    }

    [Fact]
    public void TenRoundsKeepHistoryAndPointAndMakeThePlayerDataRow()
    {
        string[] screens = Screens(Run(SignUp + LogIn + NineRounds + Ranking + Round + Ranking));
        int[] scores = screens.Where(s => !s.Contains("RankingBox")).Select(s => int.Parse(Text(s, "Score"))).ToArray();
        Assert.Equal(10, scores.Length);
        Assert.DoesNotMatch("(?m)^ +Name \"aly\"", screens[9]);
        Assert.Equal("Play 1 more times", Text(screens[9], "Warning"));
        string ranking = screens.Last(), point = scores.Sum() / 10 + "(" + scores.Max() + ")";
        Assert.Equal(string.Join(" - ", scores), Text(ranking, "MyHistory"));
        Assert.Equal(point, Text(ranking, "MyPoint"));
        Assert.Matches("Rank \"" + Text(ranking, "MyRanking") + "\"\n +Name \"aly\"\n +Score \"" + Regex.Escape(point) + "\"", ranking);
        Assert.DoesNotContain("Warning", ranking);
        JsonNode row = JsonNode.Parse(File.ReadAllText(Path.Combine(m_dir, "ncmb.json")))["PlayerData"].AsArray().Single(r => (string)r["PlayerName"] == "aly");
        Assert.Equal("alice", (string)row["userName"]);
    }

    [Fact]
    public void RankingShowsTheTopPlayersAndThePlayersOwnLine()
    {
        string[] screens = Screens(Run(SignUp + LogIn + Ranking + "show\n"));
        Assert.Equal(new[] { "1 st", "2 nd", "3 th" }, Texts(screens[0], "Rank").Take(3));
        Assert.Equal("Runner01", Text(screens[0], "Name"));
        Assert.Equal("212(272)", Texts(screens[0], "Score")[1]);
        Assert.Equal("aly", Text(screens[0], "MyName"));
        Assert.Equal("Play 10 more times", Text(screens[0], "Warning"));
        Assert.DoesNotContain("Loading", screens[0]);
        Assert.DoesNotContain("RankingBox", screens[1]);
        Assert.Contains("Lobby", screens[1]);
    }

    [Fact]
    public void RankingOrdersByPointOrRecordWithTiesAndMedals()
    {
        string[] screens = Screens(Run(SignUp + LogIn + Ranking.Replace("show\n", "show\nclick CRankingScroll.setListIndex\nshow\n") + "wait 5\n" + Ranking));
        string[] ranks = Texts(screens[0], "Rank"), names = Texts(screens[0], "Name");
        Assert.Equal(15, ranks.Length);
        Assert.Equal(new[] { "1 st", "2 nd", "3 th", "3 th", "5 " }, ranks.Take(5));
        Assert.Equal(new[] { "Runner03", "Runner04" }, names.Skip(2).Take(2));
        Assert.Equal("Record", Text(screens[1], "ListIndex"));
        Assert.Equal(new[] { "Runner01", "Runner02", "Runner04", "Runner03", "Runner05" }, Texts(screens[2], "Name").Take(5));
    }

    [Fact]
    public void ANicknameChangeReachesTheLobbyTheAccountAndTheRanking()
    {
        string[] screens = Screens(Run(SignUp + LogIn + NineRounds + Round + "click CAuthing.SetShowNicknameChange\nshow\n" + Keys("zoe") + "click CAuthing.SetNickname\nwait 0.1\nshow\n" + Ranking));
        Assert.Contains("NicknameChangeBox", screens[10]);
        Assert.Equal("zoe", Text(screens[11], "PlayerName"));
        Assert.Equal("Nickname has been changed", Text(screens[11], "NoticeText"));
        Assert.Contains("Name \"zoe\"", screens[12]);
        Assert.Equal("zoe", Text(Screens(Run(Relogin + "show\n"))[0], "PlayerName"));
    }

    [Fact]
    public void MuteSilencesTheGameAndTheBlogOpensFromTheLobbyOnly()
    {
        string output = Run(SignUp + LogIn + "click Config.onButtonBlog\nclick Config.onButtonMute\nclick CMainNetwork.SetStartPlay\nwait 2\nclick Config.onButtonBlog\nclick Config.onButtonMute\nwait 1\n");
        Assert.Single(Regex.Matches(output, @"\[open url\] https://blog.example/devlog/1"));
        int muted = output.IndexOf("> click Config.onButtonMute"), unmuted = output.LastIndexOf("> click Config.onButtonMute");
        Assert.DoesNotContain("[sound]", output.Substring(muted, unmuted - muted));
        Assert.Contains("[sound] timer", output.Substring(unmuted));
    }

    [Fact]
    public void SimulatedRunnersUpdateTheirRowsTenTimes()
    {
        string[] screens = Screens(Run(SignUp + LogIn + "click CTelvivanBox.SetShow\nshow\nclick CTelvivanBox.SetDevPlayerDataPlay\nwait 120\nshow\n" + Ranking));
        Assert.Contains("TelvivanBox", screens[0]);
        string[] runs = Text(screens[1], "SeasonIndex").Split("\\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(10, runs.Length);
        Match last = Regex.Match(runs.Last(), @"^(Runner\d\d) : \d+ \((\d+)\)$");
        Assert.True(last.Success);
        Assert.Matches("Name \"" + last.Groups[1].Value + "\"\n +Score \"" + last.Groups[2].Value + @"\(", screens[2]);
    }

    [Fact]
    public void ADemoStartWipesThePrefsAndLogsInAsDemouser()
    {
        Run(SignUp + LogIn + Start);
        string[] screens = Screens(Run("wait 0.2\nshow\nclick CMainNetwork.SetStartPlay\nshow\n", "m_isTelvivan=true"));
        Assert.Contains("Lobby", screens[0]);
        Assert.Equal("Demo", Text(screens[0], "PlayerName"));
        Assert.Contains("Tutorial", screens[1]);
    }

    [Fact]
    public void AnOfflineStartPlaysWithoutSaving()
    {
        Run(SignUp + LogIn);
        string data = File.ReadAllText(Path.Combine(m_dir, "ncmb.json"));
        string[] screens = Screens(Run("wait 0.1\nshow\n" + Start + "wait 15\nshow\n", "m_isServerConnect=false"));
        Assert.Contains("Lobby", screens[0]);
        Assert.Equal("server not connect", Text(screens[0], "SeasonIndex"));
        Assert.Equal("aly", Text(screens[0], "PlayerName"));
        Assert.True(int.Parse(Text(screens[1], "Score")) > 0);
        Assert.Equal("", Text(screens[1], "Record"));
        Assert.Equal(data, File.ReadAllText(Path.Combine(m_dir, "ncmb.json")));
    }

    [Fact]
    public void AnAdReplacesTheFifthRoundOnlyAfterADayFromTheSkipDate()
    {
        Run(SignUp + LogIn);
        foreach (int days in new[] { 0, -2 })
        {
            Edit("PlayerPrefs.json", json => { json["playcount"] = "4"; json["skipAD"] = DateTime.Now.AddDays(days).ToString(CultureInfo.InvariantCulture); });
            string output = Run(Relogin + "click CMainNetwork.SetStartPlay\nshow\nclick CMainNetwork.SetStartPlay\nshow\n");
            string[] screens = Screens(output);
            Assert.Equal(days < 0, output.Contains("[ad shown] ads_video"));
            Assert.Equal(days < 0 ? "" : "3", Text(screens[0], "Countdown"));
            Assert.Equal("3", Text(screens[1], "Countdown"));
        }
    }
}
