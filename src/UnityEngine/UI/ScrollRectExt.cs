/*
 * Extends ScrollRect with pull-to-refresh, load-more near the bottom, and a flag telling buttons
 * whether a touch began during scrolling. Each scroll value change recomputes indicatorPercent
 * from how far the content is pulled down and fires eventAutoLoad near the bottom. Ending a drag
 * fires eventPullToRefresh once the pull reaches diffPullToRefresh and checks the bottom again.
 * LateUpdate records whether velocity exceeds 10 on either axis, and the next touch start in
 * Update uses that to set isEnableClick, which OnBeginDrag clears.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.UI {
	// ネイティブのScrollRectを継承
	[AddComponentMenu ("UI/Scroll Rect Ext", 36)]
	public class ScrollRectExt : ScrollRect, IBeginDragHandler, IEventSystemHandler {
		
		////////////////////
		// Private 変数
		////////////////////
		private bool isEnableScrollControl = true;
		private bool isEnableClick;
		private bool isScrollNow;
		
		////////////////////
		// Public 変数
		////////////////////
		public UnityEvent eventPullToRefresh;
		
		public float scrollViewHeight;
		public UnityEvent eventAutoLoad;
		
		public float diffPullToRefresh = 300.0f;
		
		public float indicatorPercent { get; private set; }
		
		void Start () {
			isEnableClick = true;
			// Overrides the inspector deceleration so scrolling stops sooner.
			decelerationRate = 0.5f;
		}
		
		////////////////////
		// 今の座標
		////////////////////
		void calcPrevPos(Vector2 v) {
			// Pulling content down makes anchoredPosition.y negative; with diffPullToRefresh 300,
			// y = -150 gives 0.5 and y = -450 gives 1.5, clamped below to 1.
			indicatorPercent = -content.anchoredPosition.y / diffPullToRefresh;
			if(indicatorPercent < 0.0f) {
				indicatorPercent = 0.0f;
			}
			else if(indicatorPercent > 1.0f) {
				indicatorPercent = 1.0f;
			}
		}
		
		////////////////////
		// 残りの座標
		////////////////////
		void calcUnderPos(Vector2 v) {
			// Remaining height is content height minus scroll offset; for height 1000, offset 700
			// and scrollViewHeight 400, 300 < 400 fires, and it keeps firing on each value change
			// while below the threshold.
			if(content.sizeDelta.y - content.anchoredPosition.y < scrollViewHeight) {
				// 下部に達した時に発動
				eventAutoLoad.Invoke();
			}
		}
		
		// Ext
		// OnEnable時に呼ばれる
		protected override void OnEnable() {
			base.OnEnable();
			
			// Removing before adding keeps each listener registered once across repeated enable
			// cycles.
			onValueChanged.RemoveListener(calcPrevPos);
			onValueChanged.AddListener(calcPrevPos);
			onValueChanged.RemoveListener(calcUnderPos);
			onValueChanged.AddListener(calcUnderPos);
		}
        
		// Ext
		// スクロールを終えた時
		public override void OnEndDrag(PointerEventData eventData) {
			base.OnEndDrag(eventData);
			
			// Because indicatorPercent is clamped, reaching 1 means the pull went at least
			// diffPullToRefresh.
			if(indicatorPercent >= 1.0f) {
				// 引っ張り更新判定
				eventPullToRefresh.Invoke();
			}
			
			// Same bottom test as calcUnderPos, so eventAutoLoad can fire again when the drag
			// ends.
			if(content.sizeDelta.y - content.anchoredPosition.y < scrollViewHeight) {
				// 下部に達した時に発動
				eventAutoLoad.Invoke();
			}
		}
		
		// Ext
		// ボタンを押したかどうか
		public bool IsEnableClick() {
			return isEnableClick;
		}
		
		// Ext
		// Scroll操作を切り替え
		public void EnableScrollControl(bool sw) {
			isEnableScrollControl = sw;
		}
		
	    void Update() {
	        if(isEnableScrollControl) {
	            if(Input.touchCount > 0) {
	                if(Input.touches[0].phase == TouchPhase.Began) {
	                    // ボタン
	                    isEnableClick = !isScrollNow;
	                }
			    }
			}
	    }
	    
	    void LateUpdate() {
	    	base.LateUpdate();
	    	
	    	if(isEnableScrollControl) {
	    		isScrollNow = false;
	    		// Above 10 on either axis counts as scrolling; otherwise each axis above 5 is
	    		// zeroed, so (8, 3) becomes (0, 3) and (4, 3) is left as is.
	    		if(Mathf.Abs(velocity.x) > 10.0f || Mathf.Abs(velocity.y) > 10.0f) {
	    			isScrollNow = true;
	    		}
	    		else {
				    if(Mathf.Abs(velocity.x) > 5.0f) {
				        velocity = new Vector2(0.0f, velocity.y);
				    }
				    
				    if(Mathf.Abs(velocity.y) > 5.0f) {
				        velocity = new Vector2(velocity.x, 0.0f);
				    }
				}
			}
	    }
	    
		public override void OnBeginDrag(PointerEventData eventData) {
			base.OnBeginDrag(eventData);
			
			if(isEnableScrollControl) {
				// Starting a drag cancels any click from the same touch.
				isEnableClick = false;
			}
		}
		
        // 子供を追加
        public static RectTransform AddItem(GameObject prefab, RectTransform content) {
            // Appends the prefab below existing content: content 200 tall and prefab 80 tall place
            // the item at y = -200 and grow content to 280, with width delta set to 0.
            Vector2 sizeDelta = new Vector2(0.0f, content.sizeDelta.y);
            
            Vector2 anchoredPosition = new Vector2(0.0f, -sizeDelta.y);
            
            sizeDelta.y += prefab.GetComponent<RectTransform>().sizeDelta.y;
            
            content.sizeDelta = sizeDelta;
            
            RectTransform component = PrefabUtil.Create<RectTransform>(prefab, content, false);
            component.anchoredPosition = anchoredPosition;
            
            return component;
        }
	}
}
