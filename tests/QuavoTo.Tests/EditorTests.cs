/*
 * Exercises the story editor's message interface end to end: hand-built JSON requests go through
 * InstantMessage with a fixed requestID, which Send checks on every answer. The tests parse
 * scripts into command lists, start and stop the test script with and without a canvas, and play a
 * generated canvas under a comma-decimal culture. They also drive EditorPreview's jump and check
 * the error answers. Tests that play a script first call StartScript, which starts it from the
 * language-choice screen and answers the nickname prompt before anything else is checked.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The story editor's messages (EditorInteractManager.InstantMessage, the console's `send`).</summary>
public class EditorTests
{
    /// <summary>
    /// Command ids count from 1 (the third parsed command below carries Id 3), so a Start at
    /// command 2 lands on the second line, which shows text of its own.
    /// </summary>
    const string Script = "(Aoi) Hello editor\n(Ren) Second line\n";

    static string Canvas
    {
        // The first episode's canvas in the folder the shared server serves from, so it is read
        // straight from disk.
        get { return Path.Combine(AppContext.BaseDirectory, "data", "files", "jp.quavoto.drama", "ep1", "canvas1.xml"); }
    }

    static string B64(string s)
    {
        // Scripts travel inside the JSON as UTF-8 Base64, so their newlines and quotes need no
        // escaping in the hand-built request.
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
    }

    /// <summary>Sends a message as the editor does and reads the answer as JSON.</summary>
    static JObject Send(string cmd, string args = "")
    {
        // args must begin with a comma because it is spliced in after requestID; Send("Stop")
        // sends {"cmd_":"Stop","requestID":"r1"}.
        string answer = EditorInteractManager.Instance.InstantMessage("{\"cmd_\":\"" + cmd + "\",\"requestID\":\"r1\"" + args + "}");
        var json = JObject.Parse(answer);
        Assert.Equal("r1", (string)json["requestID"]);
        return json;
    }

    /// <summary>Starts the test script from the login screen and answers the new player's nickname prompt.</summary>
    static void StartScript()
    {
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice");
        // The script starts while the language choice is still on screen, before any login, and
        // the game then asks for the new player's nickname.
        Assert.True((bool)Send("Start", ",\"scriptBase64\":\"" + B64(Script) + "\"")["success"]);
        Game.Until(() => Game.Shows("m_inputField"), "the nickname prompt");
        Assert.True(StandInConsole.Type("m_inputField", "Taro"));
        Game.Click("BtnOnOk");
        Game.Until(() => Game.Shows("Hello editor"), "the script's first line");
    }

    [Fact]
    public void PingAndParseScriptAnswerJson()
    {
        Game.Begin();
        Assert.Equal("Pong", (string)Send("Ping")["result"]);

        var result = (JArray)Send("ParseScript", ",\"textBase64\":\"" + B64("(Aoi) Hi\nwait_input\n@Aoi enter(expression:smile)\n") + "\"")["result"];
        // Each command serialises as an object with one property named after its type, so the
        // first property's name gives the sequence.
        Assert.Equal(new[] { "ContentCommand", "WaitCommand", "CharacterCommand" }, result.Select(c => ((JProperty)c.First).Name));
        Assert.Equal("Aoi", (string)result[0]["ContentCommand"]["NickName"]);
        // Id counts commands from 1, so the third command carries 3.
        Assert.Equal(3, (int)result[2]["CharacterCommand"]["Id"]);

        // block lines with a comment after them, and a fractional wait in a comma-decimal culture
        Game.CommaDecimals(() =>
        {
            // Parsed under de-DE, whose decimal separator is a comma, so the wait's 0.5 checks
            // that parsing does not follow the current culture.
            result = (JArray)Send("ParseScript", ",\"textBase64\":\"" + B64("if(a)\n{ // then\n(Aoi) Hi\n} // end of if\nelse // otherwise\n{\n(Aoi) Ho\n}\nwait(0.5)\n") + "\"")["result"];
        });
        // The if and else blocks give a start, one condition per branch and a single end; the
        // trailing // remarks add no commands.
        Assert.Equal(new[] { "ConditionStartCommand", "ConditionCommand", "ContentCommand", "ConditionCommand", "ContentCommand", "ConditionEndCommand", "WaitCommand" },
            result.Select(c => ((JProperty)c.First).Name));
        // The else branch's condition is stored as the expression "1".
        Assert.Equal("1", (string)result[3]["ConditionCommand"]["Expression"]);
        Assert.Equal(0.5f, (float)result[6]["WaitCommand"]["Time"]);
    }

    [Fact]
    public void StartPlaysTheScriptReportsItsStateAndStops()
    {
        Game.Begin();
        StartScript();
        // Read after the first line shows, so the permanent UI state holds its speaker and text.
        var state = Send("GetSceneState")["result"]["permanent"]["ui"];
        Assert.Equal("Aoi", (string)state["speakerName"]);
        Assert.Contains("Hello editor", (string)state["text"]);

        // a second Start while the first plays, at the second command, with a canvas
        Send("Start", ",\"scriptBase64\":\"" + B64(Script) + "\",\"command\":2,\"canvasURL\":\"" + Canvas + "\"");
        Game.Until(() => Game.Shows("Second line"), "the second line");
        // namesOnly answers bare nodes whose ids are the canvas file's three nodes, compared in
        // that order.
        var nodes = ((JArray)Send("GetCanvasTypes", ",\"namesOnly\":true")["result"]).Select(n => (string)n["id"]);
        Assert.Equal(new[] { "Room", "Aoi", "Ren" }, nodes);

        Assert.True((bool)Send("Stop")["success"]);
        // The thread is checked only after a second of frames has run after Stop answers.
        StandIn.RunFor(1);
        Assert.Null(GameManager.Instance.ActiveThread);
        Assert.False(Game.Shows("Second line"));
    }

    [Fact]
    public void AScriptOnItsOwnCanvasPlaysInACommaDecimalCulture()
    {
        // a canvas with a texture memory limit whose first image is missing, a two-frame sequence and a skeleton
        string served = Path.Combine(AppContext.BaseDirectory, "data", "files", "jp.quavoto.drama");
        string images = Path.Combine(served, "images");
        // A fresh folder for each run under the temp path, so the generated skeleton, atlas and
        // canvas never meet another test's files.
        string dir = Path.Combine(Path.GetTempPath(), "quavoto-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // A minimal skeleton with one animation, wave, of duration 24, which SetAnim plays below.
        File.WriteAllText(Path.Combine(dir, "dancer_ske.json"), "{\"armature\":[{\"name\":\"dancer\",\"animation\":[{\"name\":\"wave\",\"duration\":24}]}]}");
        File.WriteAllText(Path.Combine(dir, "dancer_tex.json"), "{\"imagePath\":\"dancer.png\"}");
        // dancer.png, which dancer_tex.json names, is a copy of a served image.
        File.Copy(Path.Combine(images, "aoi_smile.png"), Path.Combine(dir, "dancer.png"));
        string canvas = Path.Combine(dir, "canvas.xml");
        // Image and skeleton paths are absolute, so the canvas loads from the temp folder while
        // its images come from the served data.
        File.WriteAllText(canvas, "<canvas w=\"1080\" h=\"1920\" tex_cache_memory=\"64mb\"><layer name=\"chara\" camera=\"character\" />"
            + "<node name=\"Ren\"><image name=\"body\" path=\"" + images + "/nobody.png\" w=\"600\" h=\"1200\" /></node>"
            + "<node name=\"Aoi\"><image name=\"normal\" path=\"" + images + "/aoi_normal.png\" w=\"600\" h=\"1200\" /></node>"
            + "<node name=\"Seq\"><sequence times=\"0.5;0.6\" loop=\"true\"><image name=\"f0\" path=\"" + images + "/bg_room.png\" w=\"10\" h=\"10\" />"
            + "<image name=\"f1\" path=\"" + images + "/bg_street.png\" w=\"10\" h=\"10\" /></sequence></node>"
            + "<node name=\"Dancer\"><dragonbones path=\"" + dir + "/dancer_ske.json\" /></node></canvas>");
        // bgm takes an absolute path to the served sound; voice_stop sits between two lines so the
        // end of the test can check the music survives it.
        string script = "bgm(" + served + "/sounds/chime.ogg)\n@Ren enter\n@Aoi enter(x:-200.5, scale:0.5)\n@Seq enter\n@Dancer enter\n"
            + "(Aoi) Music on\nvoice_stop\n(Aoi) Still music\n";
        Game.Begin();
        StartScript();

        // The whole play runs with de-DE current, so the decimals in the canvas and script, such
        // as x:-200.5 and the times 0.5;0.6, are read under a comma culture.
        Game.CommaDecimals(() =>
        {
            Send("Start", ",\"scriptBase64\":\"" + B64(script) + "\",\"canvasURL\":\"" + canvas + "\"");
            Game.Until(() => Game.Shows("Music on"), "the first line");
            // Time when the first line shows, the reference for the sequence's frame timing.
            float shown = Time.time;
            Assert.Equal(-200.5f, CanvasManager.GetObjectPosScale("Aoi").Pos.x);
            Assert.Equal(0.5f, CanvasManager.GetObjectPosScale("Aoi").Scale);

            // the second frame shown for its own 0.6 s
            Func<bool> second = () => StandIn.Roots.Select(r => r.transform.Child("f1", true)).First(t => t != null).parent.gameObject.activeSelf;
            Game.Until(second, "the sequence's second frame");
            // The first frame lasts 0.5 s, so f1 must be active less than 0.6 s after the line
            // showed.
            Assert.True(Time.time - shown < 0.6f);
            StandIn.RunFor(0.3f);
            // Still active 0.3 s later, as f1 keeps its own 0.6 s rather than the first frame's
            // 0.5.
            Assert.True(second());

            // an animation played to its end at once finishes at once
            bool finished = false;
            // The completion callback must already have run by the time SetAnim returns.
            CanvasManager.SetAnim("Dancer", "wave", -1, 0, () => finished = true);
            Assert.True(finished);

            Game.Tap();
            Game.Until(() => Game.Shows("Still music"), "the line after voice_stop");
            Assert.True(AudioManager.getChannel(AudioGroup.GroupType.BGM, "music").source.isPlaying);
        });
    }

    [Fact]
    public void PreviewJumpReplacesItsCommandThread()
    {
        Game.Begin();
        StartScript();
        var canvas = new CanvasData();
        Assert.True(canvas.Load(Canvas));
        var preview = new EditorPreview();
        preview.Init(canvas);
        // Init builds the engine under EditorInteractManager over later frames; SetScript and Jump
        // are called only once it exists.
        Game.Until(() => EditorInteractManager.Instance.transform.Find("engine") != null, "the preview's engine");
        preview.SetScript(Script);
        preview.Jump(2);
        StandIn.RunFor(0.5f);
        // Exactly one CommandThreadV1 after the jump, so the thread that was jumped from does not
        // keep running beside the new one.
        Assert.Single(EditorInteractManager.Instance.transform.Find("engine").GetComponentsInChildren<QuavoTo.V1.CommandThreadV1>());
        preview.Finish();
    }

    [Fact]
    public void UnknownCommandsAndMissingInputsAnswerErrors()
    {
        Game.Begin();
        // An unknown cmd_ answers success false with an error that names the command.
        var answer = Send("Nope");
        Assert.False((bool)answer["success"]);
        Assert.Contains("Nope", (string)answer["error"]);
        // A message without cmd_ gets no answer at all, a null string rather than an error object.
        Assert.Null(EditorInteractManager.Instance.InstantMessage("{\"requestID\":\"r1\"}"));
        Assert.Equal("unable to read file", (string)Send("ParseScript", ",\"url\":\"/no/such/script.txt\"")["error"]);
        // The canvas XML passed as a pack cannot be read as one.
        Assert.Equal("unable to read pack", (string)Send("Start", ",\"pack\":\"" + Canvas + "\"")["error"]);
    }
}
