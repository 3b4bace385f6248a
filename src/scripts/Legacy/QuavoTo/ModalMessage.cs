/*
 * Shows a message dialog whose title, body text and OK/cancel callbacks come from a string-keyed
 * dictionary. The static Show overloads pick the in-game or out-of-game UI manager, open the modal
 * and pass the dictionary to Initialize. One frame later ExecuteAfterOneFrame calls Remap, which
 * reads the dictionary, fills the child texts and wires each child button to run its callback and
 * then Hide.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo
{
  public class ModalMessage : GNUIModal
  {
    private const string LBL_TITLE = "title";
    private const string LBL_MESSAGE = "message";
    private const string BTN_OK = "ok";
    private const string BTN_CANCEL = "cancel";
    private const string BTN_BLOCK = "block";
    /// <summary>
    /// Only ever assigned true here, because the branch that sets it runs only when the
    /// "canBeClosed" entry is true.
    /// </summary>
    private bool canBeClosed = false;

    public override void Remap()
    {
      if (Data == null)
        return;
      {
        var title = transform.Child<Text>(LBL_TITLE);
        if (title != null)
        {
          title.SetText(Data.GetValueOrDefault(LBL_TITLE)?.ToString());
        }
        // The title object is hidden when its entry is missing or empty; for example, the overload
        // without a title passes "" and so shows no title.
        title?.gameObject.SetActive(!string.IsNullOrEmpty(title?.text));
      }

      // The "block" button closes the modal only when "canBeClosed" is present and true, and it
      // runs the cancel callback first, just as the cancel button does. A non-bool value under
      // that key throws an invalid cast.
      if(Data.ContainsKey("canBeClosed") && (bool)Data["canBeClosed"]){
        canBeClosed = (bool)Data["canBeClosed"];
        transform.Child<Button>(BTN_BLOCK)?.onClick.AddListener(delegate
        {
          ((Action)Data.GetValueOrDefault("cbCancel"))?.Invoke();
          Hide();
        });
      }

      {
        var message = transform.Child<Text>(LBL_MESSAGE);
        message?.SetText(Data.GetValueOrDefault(LBL_MESSAGE)?.ToString());
      }
      transform.Child<Button>(BTN_OK)?.onClick.AddListener(delegate
      {
        ((Action)Data.GetValueOrDefault("cbOk"))?.Invoke();
        Hide();
      });
      
      // The cancel button shows only for a non-null cancel callback. The string overloads always
      // add the key, so a null cbCancel hides the button.
      transform.Child<Button>(BTN_CANCEL)?.gameObject.SetActive(Data != null && Data.ContainsKey("cbCancel") && Data["cbCancel"] != null);
      transform.Child<Button>(BTN_CANCEL)?.onClick.AddListener(delegate
      {
        ((Action)Data.GetValueOrDefault("cbCancel"))?.Invoke();
        Hide();
      });
    }

    public override void ExecuteAfterOneFrame()
    {
      base.ExecuteAfterOneFrame();
      Remap();
    }


    public static ModalMessage Show(IDictionary<string, object> param)
    {
      var modalMessage = SingletonMonoBehaviour<GameManager>.Instance.IsInGame ?
        GameUIManager.ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE).GetComponent<ModalMessage>() :
        UIManager.ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE).GetComponent<ModalMessage>();
      modalMessage.Initialize(param, null);
      return modalMessage;
    }
    public static ModalMessage Show(string message, string title, Action cbOk = null, Action cbCancel = null)
    {

      var param = new Dictionary<string, object>();
      param.Add("message", message);
      param.Add("title", title);
      param.Add("cbOk", cbOk);
      param.Add("cbCancel", cbCancel);
      var modalMessage = SingletonMonoBehaviour<GameManager>.Instance.IsInGame ?
        GameUIManager.ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE).GetComponent<ModalMessage>() :
        UIManager.ShowModal<ModalMessage>(ModalName.MODAL_MESSAGE).GetComponent<ModalMessage>();
      modalMessage.Initialize(param, null);
      return modalMessage;
    }
    public static ModalMessage Show(string message, Action cbOk = null, Action cbCancel = null)
    {
      return Show(message, "", cbOk, cbCancel);
    }

  }
}
