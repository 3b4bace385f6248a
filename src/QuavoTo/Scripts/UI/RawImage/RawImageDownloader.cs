/*
 * A RawImage that stays hidden until a downloaded texture is applied. Both LoadImage overloads
 * compare the requested URL with the last one applied; on a match they re-enable the image and run
 * the callback at once. Otherwise they download the texture through DownloadManager, passing a
 * retry value of 5, and the resource overload also passes the encryption key. In the download
 * callback, the image is enabled and records the URL and texture only if the component still
 * exists; the callback runs either way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class RawImageDownloader : RawImage
    {
        /// <summary>
        /// URL of the last texture applied. It is set only when a download finishes, so two
        /// overlapping calls for a new URL both download.
        /// </summary>
        private string m_Url = null;

        /// <summary>
        /// Componentの初期化コールバック.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Hidden from the start until a texture is assigned.
            base.enabled = false;
        }

        /// <summary>
        /// 画像を読み込む.
        /// </summary>
        public void LoadImage(string url, Action cb = null)
        {
            // A null or empty URL returns without running the callback.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // Example: loading the same URL twice downloads only once; the second call only
            // re-enables the image and calls back.
            if (string.Equals(url, this.m_Url))
            {
                base.enabled = true;

                if (cb != null)
                {
                    cb.Invoke();
                }

                return;
            }

            var options = new Dictionary<string,object>() {
                {"retry", 5}
            };
            // テクスチャをダウンロード
            DownloadManager.Instance.DownloadTexture(url, options, (tex) =>
            {
                // NOTE: 非同期でダウンロードして処理が戻ってきた時に登録先の RawImage 自体が Destroy されてしまっている場合があるので、その場合の null 参照を回避すべく明示的な null チェック.
                if (this != null)
                {
                    base.enabled = true;
                    this.m_Url = url;

                    // テクスチャを登録
                    base.texture = tex;
                }


                // Runs even when the component was destroyed during the download, so the callback
                // must not rely on this image.
                if (cb != null)
                {
                    cb.Invoke();
                }
            });
        }
        
        /// <summary>
        /// 画像情報オブジェクトから画像を読み込む.
        /// </summary>
        public void LoadImage(DramaResourceMasterData resource, Action cb = null)
        {
            // A null resource returns without running the callback.
            if (resource == null)
            {
                return;
            }

            // Only the URL is compared, so two resources with the same URL but different keys
            // count as the same image.
            if (string.Equals(resource.Url, this.m_Url))
            {
                base.enabled = true;
                
                if (cb != null)
                {
                    cb.Invoke();
                }
                
                return;
            }
            
            // The same encryption key is passed under two option names.
            var options = new Dictionary<string,object>() {
                {"s3_encryption_key", resource.EncryptionKey},
                {"encryption_key", resource.EncryptionKey},
                {"retry", 5}
            };
            // テクスチャをダウンロード
            DownloadManager.Instance.DownloadTexture(resource.Url, options, (tex) =>
            {
                // NOTE: 非同期でダウンロードして処理が戻ってきた時に登録先の RawImage 自体が Destroy されてしまっている場合があるので、その場合の null 参照を回避すべく明示的な null チェック.
                if (this != null)
                {
                    base.enabled = true;
                    this.m_Url = resource.Url;

                    // テクスチャを登録
                    base.texture = tex;
                }


                if (cb != null)
                {
                    cb.Invoke();
                }
            });
        }
    }
}
