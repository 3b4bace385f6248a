/*
 * Dialog with a single OK action. One frame after showing it fills the message and optional title
 * and keeps the cbOk callback; OnOK runs that callback and then hides. Data without both "cbOk"
 * and "message" leaves the message blank, and OK then only hides.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

namespace QuavoTo
{
  // 二回目以降のインストールでルビーを自動的に付与するダイアログを指す
  public class ModalRubyPrize : GNUIModal
  {
    [SerializeField]
    private Text m_Message;
    [SerializeField]
    private Text m_Title;

    private Action cbOk;

    void Awake()
    {
    }

    public override void Init()
    {
      base.Init();
      m_Message.text = "";
    }

    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      if (Data != null && Data.ContainsKey("cbOk") && Data.ContainsKey("message"))
      {
        if (m_Message != null)
        {
          m_Message.text = (string)Data["message"];
        }
        if (m_Title != null && Data.ContainsKey("title"))
        {
          m_Title.text = (string)Data["title"];
        }
        cbOk = (Action)Data["cbOk"];
      }
    }

    public void OnOK()
    {
      if (cbOk != null)
      {
        cbOk();
      }
      Hide();
    }
  }
}
