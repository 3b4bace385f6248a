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
    const string Script = "(Aoi) Hello editor\n(Ren) Second line\n";

    static string Canvas
    {
        get { return Path.Combine(AppContext.BaseDirectory, "data", "files", "jp.quavoto.drama", "ep1", "canvas1.xml"); }
    }

    static string B64(string s)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
    }

    /// <summary>Sends a message as the editor does and reads the answer as JSON.</summary>
    static JObject Send(string cmd, string args = "")
    {
        string answer = EditorInteractManager.Instance.InstantMessage("{\"cmd_\":\"" + cmd + "\",\"requestID\":\"r1\"" + args + "}");
        var json = JObject.Parse(answer);
        Assert.Equal("r1", (string)json["requestID"]);
        return json;
    }

    /// <summary>Starts the test script from the login screen and answers the new player's nickname prompt.</summary>
    static void StartScript()
    {
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice");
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
        Assert.Equal(new[] { "ContentCommand", "WaitCommand", "CharacterCommand" }, result.Select(c => ((JProperty)c.First).Name));
        Assert.Equal("Aoi", (string)result[0]["ContentCommand"]["NickName"]);
        Assert.Equal(3, (int)result[2]["CharacterCommand"]["Id"]);
    }

    [Fact]
    public void StartPlaysTheScriptReportsItsStateAndStops()
    {
        Game.Begin();
        StartScript();
        var state = Send("GetSceneState")["result"]["permanent"]["ui"];
        Assert.Equal("Aoi", (string)state["speakerName"]);
        Assert.Contains("Hello editor", (string)state["text"]);

        // a second Start while the first plays, at the second command, with a canvas
        Send("Start", ",\"scriptBase64\":\"" + B64(Script) + "\",\"command\":2,\"canvasURL\":\"" + Canvas + "\"");
        Game.Until(() => Game.Shows("Second line"), "the second line");
        var nodes = ((JArray)Send("GetCanvasTypes", ",\"namesOnly\":true")["result"]).Select(n => (string)n["id"]);
        Assert.Equal(new[] { "Room", "Aoi", "Ren" }, nodes);

        Assert.True((bool)Send("Stop")["success"]);
        StandIn.RunFor(1);
        Assert.Null(GameManager.Instance.ActiveThread);
        Assert.False(Game.Shows("Second line"));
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
        Game.Until(() => EditorInteractManager.Instance.transform.Find("engine") != null, "the preview's engine");
        preview.SetScript(Script);
        preview.Jump(2);
        StandIn.RunFor(0.5f);
        Assert.Single(EditorInteractManager.Instance.transform.Find("engine").GetComponentsInChildren<QuavoTo.V1.CommandThreadV1>());
        preview.Finish();
    }

    [Fact]
    public void UnknownCommandsAndMissingInputsAnswerErrors()
    {
        Game.Begin();
        var answer = Send("Nope");
        Assert.False((bool)answer["success"]);
        Assert.Contains("Nope", (string)answer["error"]);
        Assert.Null(EditorInteractManager.Instance.InstantMessage("{\"requestID\":\"r1\"}"));
        Assert.Equal("unable to read file", (string)Send("ParseScript", ",\"url\":\"/no/such/script.txt\"")["error"]);
        Assert.Equal("unable to read pack", (string)Send("Start", ",\"pack\":\"" + Canvas + "\"")["error"]);
    }
}
