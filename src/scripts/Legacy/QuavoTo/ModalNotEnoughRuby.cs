/*
 * Dialog that offers to buy more rubies. Init resolves the title and buttons, blanks the title,
 * wires 'get more' to open the shop on its ruby tab and the block button to Hide, and shows the
 * shop header, which OnDestroy closes. One frame later the title is set from the "title" data
 * entry if there is one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
  // もらえるルビーが無いことを示すダイアログ
  public class ModalNotEnoughRuby : GNUIModal
  {
    private const string TITLE = "TxtTitle";
    private const string BTN_GET_MORE = "BtnGetMore";
    private const string BTN_CANCEL = "block";

    [SerializeField]
    private Text m_Title;
    [SerializeField]
    private Button BtnGetMore;
    [SerializeField]
    private Button BtnCancel;


    public override void Init()
    {
      base.Init();
      Remap();
      m_Title.text = "";
      if (BtnGetMore) // ボタンレイアウトなしでリソースを読み込んでしまっていたので、なければ登録しないようにする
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
      // Inspector references take priority; a child lookup only fills a field that is still empty.
      m_Title = m_Title ?? transform.Child<Text>(TITLE);
      BtnGetMore = BtnGetMore ?? transform.Child<Button>(BTN_GET_MORE);
      BtnCancel = BtnCancel ?? transform.Child<Button>(BTN_CANCEL);
    }

    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      if (Data != null && Data.ContainsKey("title") && m_Title != null)
      {
        m_Title.text = (string)Data["title"];
      }
    }

    public void OpenShop()
    {
      var data = new Dictionary<string, object>();
      data.Add("tab", "ruby");
      GlobalSceneManager.ShowShop(data);
    }

    void OnDestroy(){
      ShopHeader.Close();
    }
  }
}
