/*
 * Dialog for running out of tickets, with a shop shortcut and a refill countdown. Init resolves
 * the child widgets, hides the countdown, wires 'get more' to the shop's ticket tab and the block
 * button to Hide, and shows the shop header that OnDestroy closes. On every frame that user status
 * is loaded, Refresh shows the countdown while a ticket refill is in progress and hides it
 * otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

namespace QuavoTo
{
  // チケットが足りないことを表示するモーダル
  public class ModalNotEnoughTicket : GNUIModal
  {
    private const string HEADER = "ShopHeader";
    private const string BTN_GET_MORE = "BtnGetMore";
    private const string COOL_DOWN_OBJ = "CoolDownObj";
    private const string COOL_DOWN_TIME = "CoolDownTime";
    private const string BTN_CANCEL = "block";
    [SerializeField]
    private Button BtnGetMore;
    [SerializeField]
    private Text m_CoolDownTime;
    [SerializeField]
    private GameObject m_CoolDownObj;
    [SerializeField]
    private GameObject m_header;
    private Button BtnCancel;
    /// <summary>
    /// Remaining seconds at the previous Refresh, so a punch fires once for a matching second
    /// rather than on every frame of it.
    /// </summary>
    private int m_lastRemainTime = -1;


    void Awake()
    {
    }

    public override void Init()
    {
      base.Init();
      Remap();
      if (m_CoolDownObj)
      {
        m_CoolDownObj.SetActive(false);
      }
      if (BtnGetMore)	// ボタンレイアウトなしでリソースを読み込んでしまっていたので、なければ登録しないようにする
      {
        BtnGetMore.onClick.AddListener(this.OpenShop);
      }
      if (BtnCancel)
      {
        BtnCancel.onClick.AddListener(this.Hide);
      }
      ShopHeader.Show(transform);
    }

    public override void Remap()
    {
      BtnGetMore = BtnGetMore ?? transform.Child<Button>(BTN_GET_MORE);
      BtnCancel = BtnCancel ?? transform.Child<Button>(BTN_CANCEL);
      m_CoolDownTime = m_CoolDownTime ?? transform.Child<Text>(COOL_DOWN_TIME);
      m_CoolDownObj = m_CoolDownObj ?? transform.Child(COOL_DOWN_OBJ).gameObject;
      m_header = m_header ?? transform.Child<Transform>(HEADER).gameObject;
    }

    public void Refresh()
    {
      if (SingletonMonoBehaviour<UserDataManager>.Instance.IsRefillingTicket())
      {
        // Whether the countdown was already visible; on the frame it first appears it scales in
        // from zero instead of punching.
        bool shown = m_CoolDownObj.activeSelf;
        m_CoolDownObj.SetActive(true);
        int remainTime = (int)SingletonMonoBehaviour<UserDataManager>.Instance.GetTimeTillRefillTicket();
        if (remainTime >= 0)
        {
          Action _anim = () =>
          {
            return;
          };
          if (!shown)
          {
            m_CoolDownObj.transform.localScale = Vector3.one;
            iTween.ScaleFrom(m_CoolDownObj, iTween.Hash("scale", Vector3.zero, "oncomplete", _anim));
          }
          TimeSpan span = TimeSpan.FromSeconds(remainTime);
          // Shown as hours:minutes:seconds, so 3725 seconds gives 01:02:05. TimeSpan.Hours wraps
          // at 24, so whole days are not shown.
          m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
          // The box punches on seconds ending in 0 or 5 of the countdown, for example at 00:10:35
          // but not at 00:10:36.
          if (shown && span.Seconds % 5 == 0 && remainTime != m_lastRemainTime)
          {
            transform.localScale = Vector3.one;
            iTween.PunchScale(m_CoolDownObj, new Vector3(0.2f, 0.3f), 1f);
          }
          m_lastRemainTime = remainTime;
          return;
        }
        // A negative remaining time shows all zeros.
        m_CoolDownTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
        return;
      }
      m_CoolDownObj.SetActive(false);
    }

    void Update()
    {
      if (SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
      {
        return;
      }
      Refresh();
    }

    public void OpenShop()
    {
      var data = new Dictionary<string, object>();
      data.Add("tab", "ticket");
      GlobalSceneManager.ShowShop(data);
    }

    void OnDestroy(){
      ShopHeader.Close();
    }
  }
}
