/*
 * Turns screen touches into static input shared by other scripts: a left and a right virtual
 * joystick, a free tap position, and one-frame fire pulses. Each Update first clears the pulses
 * raised last frame, then walks every touch by phase. A Began touch near a joystick centre claims
 * that stick for its finger id. Any other Began touch not over UI becomes the tap finger. Moved
 * touches update the axis and knob of the stick they own. Ended touches release sticks and raise
 * fire or touchFire, which other code reads before the next Update clears them.
 */
using Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

[System.Serializable]
public class TouchJoystick : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the most recently woken instance wins.
	/// </summary>
	public static TouchJoystick Instance;
	public static Vector3 leftAxis = Vector3.zero;
	public static Vector3 rightAxis = Vector3.zero;
	public static Vector2 touchPos = Vector2.zero;
	public static bool touchFire = false;
	public static bool fire = false;

	private static Vector2 screenCenter = Vector3.zero;
	private static Vector3 _touchDelta;
	/// <summary>
	/// Tap offset from the screen centre, laid on the XZ plane with Y zeroed, for use as a world
	/// direction.
	/// </summary>
	public static Vector3 touchDelta
	{
		get{
			_touchDelta.x = touchPos.x - screenCenter.x;
			_touchDelta.y = 0f;
			_touchDelta.z = touchPos.y - screenCenter.y;

			return _touchDelta;
		}
	}

	[Header("Touch Joystick")]
	[SerializeField]
	private Image centerLeftImage;
	[SerializeField]
	private Image joystickLeftImage;
	[SerializeField]
	private Image centerRightImage;
	[SerializeField]
	private Image joystickRightImage;

	private Vector2 dragCenterLeft = Vector3.zero;
	private Vector2 dragCenterRight = Vector3.zero;
	/// <summary>
	/// Each id field holds the finger that owns a stick or the tap; the starting negatives match no
	/// real finger id.
	/// </summary>
	private int rightJoyFingerId = -20;
	private int touchFingerId = -30;
	private int leftJoyFingerId = -10;

	private Vector3 directionLeft;
	private bool dragginLeft;

	private Vector3 directionRight;
	private bool dragginRight;

	//diagonal of the screen
	private float diagonal;

	private EventSystem eventSystem;

	private void Awake()
	{
		Instance = this;
		eventSystem = FindObjectOfType<EventSystem>();
	}

	void Start()
	{
		dragCenterRight = centerRightImage.rectTransform.position;
		joystickRightImage.transform.position = dragCenterRight;

		dragCenterLeft = centerLeftImage.rectTransform.position;
		joystickLeftImage.transform.position = dragCenterLeft;

		diagonal = Mathf.Sqrt(Screen.width*Screen.width + Screen.height * Screen.height);
		diagonal *= 0.871345f;//downscale ratio
		screenCenter = new Vector2((int)(Screen.width*0.5f), (int)(Screen.height*0.5f));
	}

	void OnDisable()
	{
		//reset
		leftAxis = Vector3.zero;
		rightAxis = Vector3.zero;
		touchPos = Vector2.zero;
	}

	void Update ()
	{
		// Pulses are cleared before the match-over and tutorial checks, so each one lasts exactly
		// one frame even while input is paused.
		if(fire)
			fire = false;
		
		if(touchFire)
		{
			// touchPos is zeroed here only after touchFire has been visible for one frame, so
			// readers see the release position once.
			touchPos = Vector2.zero;
			touchFire = false;
		}

		if(NetworkManager.matchOver)
		{
			gameObject.SetActive(false);
			return;
		}

		if(NetworkManager.tutorial && TutorialCanvas.Instance && TutorialCanvas.Instance.animating)
			return;

		int tc = Input.touchCount;
		if(tc>0)
		{
			for(int i = 0; i<tc; i++)
			{
				Touch touch = Input.GetTouch(i);
				switch (touch.phase){
				case TouchPhase.Began:
					//validate touch
					bool isTouch = true;

					//joystick left
					if((touch.position - dragCenterLeft).magnitude < diagonal * 0.15)
					{
						dragginLeft = true;
						joystickLeftImage.transform.position = dragCenterLeft;
						leftJoyFingerId = touch.fingerId;
						isTouch = false;
					}

					//joystick right
					if(joystickRightImage.gameObject.activeInHierarchy)
					{
						if((touch.position - dragCenterRight).magnitude < diagonal * 0.15)
						{
							dragginRight = true;
							joystickRightImage.transform.position = dragCenterRight;
							rightJoyFingerId = touch.fingerId;
							isTouch = false;
						}
					}

					if(isTouch)
						if(!OnButton(touch.fingerId))
						{
							touchPos = touch.position;
							touchFingerId = touch.fingerId;
						}

					break;

				case TouchPhase.Moved:

					//--------LEFT JOYSTICK--------
					if(touch.fingerId == leftJoyFingerId)
					{

						// Dragging past half the scaled diagonal drops the stick and zeroes its
						// axis; the break leaves the whole switch for this touch.
						if(touch.position.x > diagonal * 0.5f)
						{
							dragginLeft = false;
							leftAxis = Vector3.zero;
							joystickLeftImage.transform.position = dragCenterLeft;
							leftJoyFingerId = -1;
							break;
						}

						// The scale is 0.6 × 0.015 = 0.009 per pixel: a 100 px drag gives 0.9, and
						// a 120 px drag gives 1.08, which is normalised to 1.
						directionLeft = (touch.position - dragCenterLeft) * 0.6f;
						directionLeft *= 0.015f;
						leftAxis = directionLeft;

						if (leftAxis.sqrMagnitude > 1)
							leftAxis.Normalize ();
						// The knob moves at most 8% of the scaled diagonal from its centre,
						// reached at axis length 1.
						joystickLeftImage.transform.position = (Vector3)dragCenterLeft + leftAxis * (diagonal * 0.08f);
					}
					//----------------

					//-------RIGHT JOYSTICK--------
					if(joystickRightImage.gameObject.activeInHierarchy)
						if(touch.fingerId == rightJoyFingerId)
						{

							if(touch.position.x < diagonal * 0.5f)
							{
								dragginRight = false;
								rightAxis = Vector3.zero;
								joystickRightImage.transform.position = dragCenterRight;
								rightJoyFingerId = -1;
								break;
							}

							directionRight = (touch.position - dragCenterRight) * 0.6f;

							directionRight *= 0.015f;
							rightAxis = directionRight;

							if (rightAxis.sqrMagnitude > 1)
								rightAxis.Normalize ();

							joystickRightImage.transform.position = (Vector3)dragCenterRight + rightAxis * (diagonal * 0.08f);
						}
					//-------------------

					if(touch.fingerId == touchFingerId)
					{
						touchPos = touch.position;
					}
					break;

				case TouchPhase.Ended:
					if(touch.fingerId == leftJoyFingerId)//RESET LEFT
					{
						dragginLeft = false;
						joystickLeftImage.transform.position = dragCenterLeft;
						leftAxis = Vector3.zero;
						leftJoyFingerId = -1;
					}

					if(joystickRightImage.gameObject.activeInHierarchy && touch.fingerId == rightJoyFingerId)//RESET RIGHT
					{
						dragginRight = false;
						joystickRightImage.transform.position = dragCenterRight;
						rightAxis = Vector3.zero;
						rightJoyFingerId = -1;
						// Lifting the right stick is what fires; aiming happens while dragging.
						fire = true;
					}

					if(touch.fingerId == touchFingerId)//RESET TOUCH
						if(!OnButton(touch.fingerId))
						{
							touchPos = touch.position;
							touchFire = true;
							touchFingerId = -30;
						}
						
					break;
				}
			}
		}
		else
		{//reset

			// With no touches at all, any stick still marked as dragged is released the same way
			// as on Ended, including the fire pulse for the right stick.
			if(dragginLeft)
			{
				dragginLeft = false;
				joystickLeftImage.transform.position = dragCenterLeft;
				leftAxis = Vector3.zero;
				leftJoyFingerId = -1;
			}

			if(dragginRight)
			{
				dragginRight = false;
				joystickRightImage.transform.position = dragCenterRight;
				rightAxis = Vector3.zero;
				rightJoyFingerId = -1;
				fire = true;
			}

			// Clears the tap without a touchFire pulse, so a tap lost this way never fires.
			if(touchPos != Vector2.zero)
			{
				touchPos = Vector2.zero;
				touchFingerId = -30;
			}
		}
	}

	/// <summary>
	/// Cancels a right-stick drag without raising fire and clears any pending fire pulse.
	/// </summary>
	public void ResetFire()
	{
		if(dragginRight)
		{
			dragginRight = false;
			joystickRightImage.transform.position = dragCenterRight;
			rightAxis = Vector3.zero;
			rightJoyFingerId = -1;
		}
		fire = false;
	}

	private bool OnButton(int id)
	{
		return eventSystem.IsPointerOverGameObject(id);
	}

}
