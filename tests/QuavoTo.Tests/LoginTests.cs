using QuavoTo;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void FirstStartChoosesALanguageLogsInAndStartsTheFirstEpisode()
    {
        Game.Begin();
        Game.Until(() => Game.Shows("BtnSelect"), "the language choice");
        Game.Click("BtnSelect");
        Game.Until(() => GameManager.Instance.LoadedSaveData != null && GlobalSceneManager.Instance.IsCurrentScene("GameScene"), "the first episode");
        Assert.Equal(1, GameManager.Instance.LoadedSaveData.EpisodeId);
        Assert.Equal("jp.quavoto.drama", GameManager.Instance.LoadedDramaData.PackageName);
    }
}
