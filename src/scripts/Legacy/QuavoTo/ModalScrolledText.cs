/*
 * Shows long text in a scroll view. Show opens the modal through the in-game or out-of-game UI
 * manager and stores the text. One frame later Remap builds the scroll view from the 'Prototype
 * Item' child, and LoadUI loads the text, wires the close button and window resizes to Close, and
 * sets the scrollbar to 0.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

namespace QuavoTo
{
  /// <summary>
  /// A modal to display scrolled text.
  /// </summary>
  public class ModalScrolledText : GNUIModal
  {
    private const string SCROLL_VIEW = "ScrollView";
    private const string BTN_CLOSE = "BtnClose";
    private const string PROTOTYPE_ITEM = "Prototype Item";
    private const string ITEM_LINE = "Title";

    private DynamicVScrollText dynamicScrollView;
    private DynamicScrollTextItem prototypeItem = null;
    private Button btnClose;

    string textContent = "";

    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      Remap();
      LoadUI();
    }

    public override void Remap()
    {
      btnClose = transform.Child<Button>(BTN_CLOSE);
      // Each Remap adds a DynamicScrollTextItem to the prototype and takes its line from the
      // 'Title' child.
      prototypeItem = transform.Child(PROTOTYPE_ITEM).gameObject.AddComponent<DynamicScrollTextItem>();
      prototypeItem.line = prototypeItem.transform.Child<Text>(ITEM_LINE);
      GameObject go = transform.Child(SCROLL_VIEW).gameObject;
      // An existing scroll component and prototype are reused; only missing ones are added.
      dynamicScrollView = go.GetComponent<DynamicVScrollText>() ?? go.AddComponent<DynamicVScrollText>();
      dynamicScrollView.itemPrototype = dynamicScrollView.itemPrototype ?? prototypeItem.GetComponent<RectTransform>();
      if (!go.GetComponent<Mosframe.ScrollbarHandleSize>())
        go.AddComponent<Mosframe.ScrollbarHandleSize>();
      go.SetActive(true);
    }

    void LoadUI()
    {
      dynamicScrollView.Load(textContent);
      dynamicScrollView.windowResizeEvent = Close;

      btnClose.onClick.AddListener(Close);
      // Layout is forced before and after setting the scrollbar so the value applies to the
      // laid-out content.
      Canvas.ForceUpdateCanvases();
      dynamicScrollView.GetComponentInChildren<Scrollbar>().value = 0;
      Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Invokes the method named by the button name after its 'Btn' prefix, so 'BtnClose' calls
    /// Close.
    /// </summary>
    private void onBtnClick(Button btn)
    {
      iTween.PunchScale(btn.gameObject, new Vector3(0.8f, 0.5f, 0.0f), 0.4f);
      if (btn.name.Left(3) == "Btn")
      {
        Invoke(btn.name.Substring(3), 0.0f);
      }
    }

    private void Close()
    {
      Hide();
    }

    public static void Show(string text)
    {
      GNUIBase modal;
      if (SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
      {
        modal = GameUIManager.ShowModal<ModalScrolledText>(ModalName.MODAL_SCROLLED_TEXT);
      }
      else
      {
        modal = UIManager.ShowModal<ModalScrolledText>(ModalName.MODAL_SCROLLED_TEXT);
      }
      // The text is set after ShowModal returns; LoadUI reads it only one frame later, so it is in
      // place by then.
      modal.GetComponent<ModalScrolledText>().textContent = text;
    }
  }
}
