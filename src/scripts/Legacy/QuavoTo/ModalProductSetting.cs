/*
 * Settings list for one drama, built from the DramaMasterData in the modal data. LoadItems adds a
 * reset row when a default-slot save exists for the prologue episode, then a divider line. When
 * the drama's asset package is present it also adds a delete row and another line. Every created
 * object goes into m_SettingObjList so that ClearObjects can destroy it. Each row asks for
 * confirmation through a message modal, and deletion ends with Resume, which rebuilds the list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace QuavoTo
{
  // 設定項目をプロローグごとに追加する
  public class ModalProductSetting : GNUIModal
  {
    [SerializeField]
    private Transform m_Content;
    private bool downloadAssetFirstFlg = false;
    /// <summary>
    /// Every object created under m_Content is kept here, so clearing before a rebuild does not
    /// duplicate rows.
    /// </summary>
    List<GameObject> m_SettingObjList = new List<GameObject>();

    public override void Init()
    {
      base.Init();
      ClearObjects();
      var dat = (DramaMasterData)Data["DramaMasterData"];
    }

    /// <summary>
    /// Rows are built one frame after showing and rebuilt by Resume; Init only clears them.
    /// </summary>
    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      LoadItems();
    }

    void ClearObjects()
    {
      foreach (GameObject obj in m_SettingObjList)
      {
        GameObject.Destroy(obj);
      }
      m_SettingObjList.Clear();
    }

    public override void Resume()
    {
      ClearObjects();
      LoadItems();
    }

    void ResetPrologueProgress()
    {
      // The cancel callback does nothing, so declining leaves the list as it is.
      SingletonMonoBehaviour<UIManager>.Instance.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EPISODE_DATA_RESET"), "", () =>
      {
        // サーバに記録されたユーザの読了通知を取り消し
        var prologueMetaData = (DramaMasterData)Data["DramaMasterData"];
        // Only a save in the default slot of the prologue episode is sent for reset; without one,
        // confirming does nothing.
        if (SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData(prologueMetaData.DramaId, prologueMetaData.PrologueEpisodeId, GameManager.DEFAULT_SAVE_SLOT))
        {
          var data = SingletonMonoBehaviour<GameManager>.Instance.LoadSaveData(prologueMetaData.DramaId, prologueMetaData.PrologueEpisodeId, GameManager.DEFAULT_SAVE_SLOT);
          if (data != null)
          {
            // The loading overlay is closed in both the success and the failure callbacks of the
            // request.
            var loading = GlobalSceneManager.ShowLoading(true);
            SingletonMonoBehaviour<ApiManager>.Instance.RequestUserStoryReset(data, () =>
            {
              if (loading != null)
              {
                loading.Hide();
              }
            }, () =>
            {
              if (loading != null)
              {
                loading.Hide();
              }
            });
          }
        }
      }, () =>
      {
        return;
      });
    }

    void DeleteDramaFile(){
      SingletonMonoBehaviour<UIManager>.Instance.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DRAMA_DATA_DELETE"), "", () =>
      {
        // The coroutine runs on the UIManager singleton, so it keeps running even if this modal's
        // object is disabled.
        SingletonMonoBehaviour<UIManager>.Instance.StartCoroutine(DeleteAssets());
      }, () =>
      {
        return;
      });
    }

    IEnumerator DeleteAssets(){
      var loading = GlobalSceneManager.ShowLoading(true);
      GameManager.DeleteAssets(((DramaMasterData)Data["DramaMasterData"]).PackageName);
      // The half-second wait keeps the loading overlay up briefly before the list is rebuilt
      // without the delete row.
      yield return new WaitForSeconds(0.5f);
      if (loading != null)
      {
        loading.Hide();
      }
      Resume();
    }

    void LoadItems()
    {
      // ドラマ（プロローグか第何話か）
      DramaMasterData dramaMasterData = (DramaMasterData)Data["DramaMasterData"];
      if (SingletonMonoBehaviour<GameManager>.Instance.ExistsSaveData(dramaMasterData.DramaId, dramaMasterData.PrologueEpisodeId, GameManager.DEFAULT_SAVE_SLOT))
      {
        // With more than one episode the row is titled as resetting the prologue; with a single
        // episode, as resetting that episode.
        var title = dramaMasterData.EpisodeList.Count > 1 ? SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("PROLOGUE_RESET") : SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("EPISODE_RESET");
        AddSettingItem(title, "Items/SettingItems/ResetItem", () =>
        {
          ResetPrologueProgress();
        });
      }

      AddLine();

      if (GameManager.ExistAssets(dramaMasterData.PackageName))
      {
        AddSettingItem(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("DATA_DELETE"), "Items/SettingItems/DeleteItem", () =>
        {
          DeleteDramaFile();
        });

        AddLine();
      }
    }

    void AddLine()
    {
      var line = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
      m_SettingObjList.Add(line);
    }

    /// <summary>
    /// Hands the row its title and click action through the data dictionary passed to LoadUIBase,
    /// and tracks the row for clearing.
    /// </summary>
    void AddSettingItem(String title, String item = "Items/SettingItem", Action cb = null)
    {
      var data = new Dictionary<string, object>();
      data["title"] = title;
      data["OnClick"] = cb;
      var ui = GNUIManager.LoadUIBase(item, m_Content, data);
      m_SettingObjList.Add(ui.gameObject);
    }

    // toggleVar: the initial value of the toggle button.
    // cb: callback funtion triggered when the toggle button's value changed.
    void AddSettingItemToggle(String title, String item, bool toggleVar, Action<bool> cb = null)
    {
      var data = new Dictionary<string, object>();
      var ui = GNUIManager.LoadUIBase(item, m_Content, data);
      var tgl = ui.GetComponentInChildren<Toggle>();
      tgl.isOn = toggleVar; // set initial value.
      data["title"] = title;
      data["OnClick"] = new Action(() =>
      {
        if (cb != null)
        {
          cb(tgl.isOn);
        }
      });
      // The listener is added after the initial value is set, so that assignment does not trigger
      // cb.
      tgl.onValueChanged.AddListener(delegate(bool newVal)
      {
        if (cb != null)
        {
          cb(newVal);
        }
      });
      m_SettingObjList.Add(ui.gameObject);
    }
  }
}
