/*
 * Star-rating dialog that also decides when to ask for an app store review. IsOpenPopup allows it
 * when more than a week has passed since it was last shown and the user has not reviewed; after
 * nine weeks the reviewed flag is cleared so the prompt can return. Awake records each showing
 * time. Submitting five stars marks the user as reviewed and opens the store page, one to four
 * stars shows a thank-you message, and zero stars does nothing.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuavoTo
{
	// 一週間に一回のapp store審査ダイアログ
	public class ModalReview : GNUIModal
	{
		[SerializeField] private Button[] stars;
		[SerializeField] private Sprite defaultSprite;
		[SerializeField] private Sprite pressedSprite;
		private int starNum;
		// 再度フィードバックダイアログを表示するインターバル時間(かえってユーザーを不快にさせてしまうので短くする)
		private const double interval = 60 * 60 * 24 * 7; // 一日*7=1週間
		// フィードバックダイアログを表示した後日を空けずして再度フィードバックダイアログを表示してしまう問題への対策
		private const double resetInterval = 60 * 60 * 24 * 63; // 一日*63=9週間
		
		void Awake()
		{
      // レビューポップアップが表示された時刻を登録する
      SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch;
      SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
		}

		public static bool IsOpenPopup()
		{
			// 最後に審査画面を表示してからinterval分の時間が経っているかどうか+1週間に一度表示するようにする
			var delta = TimeUtil.SecondsSinceEpoch - SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastPopupReviewAt;
			// For example, if the popup was last shown 70 days ago the gap exceeds 63 days, so
			// IsReviewed resets and the popup opens again.
			if (delta > resetInterval)
			{
				SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed = false;
				SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
			}
			return !SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed && delta > interval;
		}

		public override void Init()
		{
      base.Init();
      starNum = 0;
      // n is copied inside the loop so each listener keeps its own star number, 1 for the first
      // button.
      for (int i = 0; i < stars.Length; ++i) { int n = i + 1; stars[i].onClick.AddListener(() => OnReview(n)); }
		}

		public void OnReview(int star)
		{
			starNum = star;
			// Stars up to the chosen one use the pressed sprite, so choosing 3 lights indexes 0 to
			// 2.
			for (int i = 0; i < stars.Length; ++i)
			{
				if (i < star)
				{
					stars[i].image.sprite = pressedSprite;
				}
				else
				{
					stars[i].image.sprite = defaultSprite;
				}
			}
		}

		public void OnSubmit()
		{
			var data = new ReviewAnalyticsData();
			data.star = starNum;
			if (starNum == 5)
			{
				AnalyticsHelper.PushData(data);
				SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsReviewed = true;
				SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();
				Hide();
				DeviceUtil.OpenStoreUrl();
			}
			else if (starNum > 0)
			{
				Action cbOk = () => { Hide(); };
				GlobalSceneManager.ShowMessageModal(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("REVIEW_THANK_YOU_MESSAGE"), "", cbOk);
				AnalyticsHelper.PushData(data);
			}
		}

		public void OnCancel()
		{
			Hide();
		}
	}
}
