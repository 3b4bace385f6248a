/*
 * Detects up, down, left and right swipes from the mouse and from touches each frame and raises
 * the matching event for subscribers. fingerUp holds where the press began and fingerDown holds
 * the latest position. checkSwipe compares the two and fires when the larger axis movement exceeds
 * SWIPE_THRESHOLD. A fired swipe moves the start point to the current position and starts a
 * one-second cooldown, during which further checks return at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace QuavoTo
{
    public class SwipeDetector : SingletonMonoBehaviour<SwipeDetector>
    {
        private Vector2 fingerDown;
        private Vector2 fingerUp;
        /// <summary>
        /// When false, the current position follows the pointer while it moves and touch moves are
        /// checked mid-gesture; when true, only release positions count.
        /// </summary>
        public bool detectSwipeOnlyAfterRelease = false;

        public float SWIPE_THRESHOLD = 100f;
        private DateTime LastSwipe = DateTime.Now;
        // 登録用のクラスをここで定義

        public delegate void SwipeEvent();
        public event SwipeEvent onSwipeUp;
        public event SwipeEvent onSwipeDown;
        public event SwipeEvent onSwipeLeft;
        public event SwipeEvent onSwipeRight;
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                fingerUp = Input.mousePosition;
                fingerDown = Input.mousePosition;
            }

            // For the mouse, a held button only updates the position; checkSwipe runs just on
            // release.
            if (Input.GetMouseButton(0) && !detectSwipeOnlyAfterRelease)
            {
                fingerDown = Input.mousePosition;
            }
            if (Input.GetMouseButtonUp(0))
            {
                fingerDown = Input.mousePosition;
                checkSwipe();
            }

            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    fingerUp = touch.position;
                    fingerDown = touch.position;
                }
                if (touch.phase == TouchPhase.Moved && !detectSwipeOnlyAfterRelease)
                {
                    fingerDown = touch.position;
                    // Touches can fire a swipe while still moving, so one long drag may trigger
                    // several swipes, each at least a second apart.
                    checkSwipe();
                }
                if (touch.phase == TouchPhase.Ended)
                {
                    fingerDown = touch.position;
                    checkSwipe();
                }
            }
        }

        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        //////////////////////ここから下Swipe判定///////////////////
        void checkSwipe()
        {
            // Cooldown: any check within one second of the last swipe is ignored, and the start
            // point is left untouched.
            if ((DateTime.Now - LastSwipe).TotalSeconds < 1)
            {
                return;
            }
            //Check if Vertical swipe
            if (verticalMove() > SWIPE_THRESHOLD && verticalMove() > horizontalValMove())
            {
                if (fingerDown.y - fingerUp.y > 0)//up swipe
                {
                    OnSwipeUp();
                }
                else if (fingerDown.y - fingerUp.y < 0)//Down swipe
                {
                    OnSwipeDown();
                }
                // Resetting the start point makes further movement count from here rather than
                // from the original press.
                fingerUp = fingerDown;
                LastSwipe = DateTime.Now;
            }

            //Check if Horizontal swipe
            else if (horizontalValMove() > SWIPE_THRESHOLD && horizontalValMove() > verticalMove())
            {
                if (fingerDown.x - fingerUp.x > 0)//Right swipe
                {
                    OnSwipeRight();
                }
                else if (fingerDown.x - fingerUp.x < 0)//Left swipe
                {
                    OnSwipeLeft();
                }
                fingerUp = fingerDown;
                LastSwipe = DateTime.Now;
            }
        }

        float verticalMove()
        {
            return Mathf.Abs(fingerDown.y - fingerUp.y);
        }

        float horizontalValMove()
        {
            return Mathf.Abs(fingerDown.x - fingerUp.x);
        }

        /////////////////// スワイプ方向のイベント呼び出し
        void OnSwipeUp()
        {
            if (onSwipeUp != null)
                onSwipeUp();
        }

        void OnSwipeDown()
        {
            if (onSwipeDown != null)
                onSwipeDown();
        }

        void OnSwipeLeft()
        {
            if (onSwipeLeft != null)
                onSwipeLeft();
        }

        void OnSwipeRight()
        {
            if (onSwipeRight != null)
                onSwipeRight();
        }
    }
}
