/*
 * Scrolls a row or column of items by sliding this transform along one local axis, driven by
 * keyboard axes, mouse drags with inertia, and taps that snap to an item. Items are spread evenly
 * over the MinScroll to MaxScroll span, with item i at offset -i times that spacing. Each frame
 * Update runs DoUpdate, then compares the item index under the old and new offset and calls
 * Shared.Instance.SelectionChanged when it differs. Drags may overshoot the range by BounceAmount,
 * and after release an overshoot eases back within 0.3 seconds. The nearest item eases to
 * SelectedZoom and the others ease to OtherZoom.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(Transform))]
public class Scroller : MonoBehaviour
{
	public enum Directions
	{
		Vertical,
		Horizontal,
	}
	
	public float MaxScroll = 100;
	public float MinScroll = 0;
	
	public float BounceAmount = 5;
	public float Friction = 100;
	
	public float MinVelocityRecalcMovementAmount = 1;
	public float VelocitySpeed = 1;
	
	public Directions Direction;
	
	public float SelectedZoom = 2;
	public float OtherZoom = 1.2f;
	
	public Collider2D Target;
	
	public Transform[] Items;
	
	
	public Camera TheCamera;
	
	/// <summary>
	/// Scroll position: the local y of this transform for Vertical, otherwise the local x; the
	/// setter leaves the other coordinates unchanged.
	/// </summary>
	float Offset
	{
		get
		{
			if(this.Direction == Directions.Vertical)
			{
				return this.transform.localPosition.y;
			}
			else
			{
				return this.transform.localPosition.x;
			}
		}
		set
		{
			Vector3 p = this.transform.localPosition;
			
			if(this.Direction == Directions.Vertical)
			{
				p.y = value;
			}
			else
			{
				p.x = value;
			}
			
			this.transform.localPosition = p;
		}
	}
	
	/// <summary>
	/// Drag and coast limits, widened past the scroll range by BounceAmount on each side so the
	/// list can overshoot before easing back.
	/// </summary>
	float BouncedMax
	{
		get
		{
			return this.MaxScroll + this.BounceAmount;
		}
	}
	
	float BouncedMin
	{
		get
		{
			return this.MinScroll - this.BounceAmount;
		}
	}
	
	/// <summary>
	/// The spacing is the span divided by the gaps between items, so it needs at least two items;
	/// e.g. Max 100, Min 0 and 5 items give 25, and offset -60 gives 2.4, which rounds to index 2.
	/// Results are clamped to valid indices.
	/// </summary>
	int OffsetToIndex(float offset)
	{
		float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
		float sep = size / (this.Items.Length - 1);
		
		int i = Mathf.RoundToInt(-offset / sep);
		
		if(i < 0) i = 0;
		if(i >= this.Items.Length) i = this.Items.Length - 1;
		
		return i;
	}
	
	/// <summary>
	/// Inverse of OffsetToIndex, rounded to a whole number: with spacing 25, index 3 gives -75.
	/// </summary>
	int IndexToOffset(int index)
	{
		float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
		float sep = size / (this.Items.Length - 1);
		
		return -Mathf.RoundToInt(sep * index);
	}
	
	public int SelectedIndex
	{
		// Jumps straight to the item's offset with no animation, then clamps it into MinScroll to
		// MaxScroll.
		set
		{
			this.Offset = this.IndexToOffset(value);
			
			if(this.Offset < this.MinScroll)
			{
				this.Offset = this.MinScroll;
			}
			else if(this.Offset > this.MaxScroll)
			{
				this.Offset = this.MaxScroll;
			}
		}
		
		get
		{
			return this.OffsetToIndex(this.Offset);
		}
	}
	
	/// <summary>
	/// The notification fires only when the offset moved and the item under it changed, so motion
	/// within one item's slot stays silent.
	/// </summary>
	void Update()
	{
		float oldOffset = this.Offset;
		
		
		DoUpdate();
		
		if(this.Offset != oldOffset && this.OffsetToIndex(oldOffset) != this.OffsetToIndex(this.Offset))
		{
			Shared.Instance.SelectionChanged();
		}
	}
	
	/// <summary>
	/// Sets item scales instantly; DoUpdate only eases them, so without this they would animate in
	/// from their stored scales.
	/// </summary>
	void OnEnable()
	{
		if(this.Items != null && this.Items.Length > 1)
		{
			int Selected = SelectedIndex;
				
			for(int i = 0; i < this.Items.Length; i ++)
			{
				Transform t = this.Items[i];
				
				Vector3 s;
				
				if(i == Selected)
				{					
					s = new Vector3(this.SelectedZoom, this.SelectedZoom, 1);
				}
				else
				{
					s = new Vector3(this.OtherZoom, this.OtherZoom, 1);
				}
					
				t.localScale = s;
			}
		}
	}
	
	/// <summary>
	/// Mouse world position on the previous drag frame; each frame's drag delta is measured from
	/// it.
	/// </summary>
	Vector3 LastMousePos = Vector3.zero;
	
	/// <summary>
	/// Time and world position of the last velocity sample; speed is measured over the movement
	/// since then.
	/// </summary>
	float LastMouseVelocityTime;
	
	Vector3 LastMouseVelocityPos;

	/// <summary>
	/// Coasting speed along the scroll axis in world units per second; zero means no inertia.
	/// </summary>
	float LastMouseVelocity = 0;
	
	/// <summary>
	/// Zero means no bounce-back is running; otherwise the time it began, with BounceStart the
	/// offset it started from.
	/// </summary>
	float BounceStartTime = 0;
	
	float BounceStart;
	
	/// <summary>
	/// Set only by a press that begins inside Target, or anywhere when Target is null; dragging and
	/// tap handling need it.
	/// </summary>
	bool TrackMouse;
	
	float LastKeyTime;
	bool LastKeyRight;
	
	/// <summary>
	/// Screen-space position and time of the press, used on release to tell a tap from a drag.
	/// </summary>
	Vector3 MouseLocationAtDown;
	float TimeAtMouseDown;
	
	void DoUpdate()
	{
		// While Shared.NextBtnCoroutine is set, all input, coasting and zoom easing stop.
		if(Shared.NextBtnCoroutine != null) return;
		
		
		if(this.Items.Length > 1)
		{
			float vert = Input.GetAxisRaw("Vertical");
			float horz = Input.GetAxisRaw("Horizontal");
			
			if(vert > 0 || horz > 0)
			{
				// A new direction, or a press after the key was released (LastKeyTime reset to 0),
				// steps at once; holding repeats every 0.5 seconds. E.g. offset -30 with spacing
				// 25 rounds to item 1 and moves to item 2 at -50.
				if(!this.LastKeyRight || this.LastKeyTime + 0.5f < Time.realtimeSinceStartup)
				{
					float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
					float sep = size / (this.Items.Length - 1);
					
					int i = Mathf.RoundToInt(-this.Offset / sep);
					
					i ++;
				
					if(i < 0) i = 0;
					if(i >= this.Items.Length) i = this.Items.Length - 1;
					
					
					
					this.Offset = -i * sep;
					
				
					this.LastKeyTime = Time.realtimeSinceStartup;
					this.LastKeyRight = true;
				}
			}
			else if(vert < 0 || horz < 0)
			{
				if(this.LastKeyRight || this.LastKeyTime + 0.5f < Time.realtimeSinceStartup)
				{
					float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
					float sep = size / (this.Items.Length - 1);
					
					int i = Mathf.RoundToInt(-this.Offset / sep);
					
					i --;
				
					if(i < 0) i = 0;
					if(i >= this.Items.Length) i = this.Items.Length - 1;
					
					
					
					this.Offset = -i * sep;
					
				
					this.LastKeyTime = Time.realtimeSinceStartup;
					this.LastKeyRight = false;
				}
			}
			else
			{
				this.LastKeyTime = 0;
			}
		}
		
		
		Vector3 p = this.TheCamera.ScreenToWorldPoint(Input.mousePosition);
		
		if(Shared.InputEnabled && Input.GetMouseButtonDown(0))
		{
			if(this.Target != null)
			{
				Bounds b = this.Target.bounds;
				
				// Using the bounds' own z lets only x and y decide; a press outside Target ends
				// the frame here, skipping zoom easing too.
				if(!b.Contains(new Vector3(p.x, p.y, this.Target.bounds.center.z)))
				{
					return;
				}
			}
			
			this.LastMousePos = p;
			
			this.LastMouseVelocityPos = this.LastMousePos;
			this.LastMouseVelocityTime = Time.time;
			
			// Cancelling the bounce timer lets a later overshoot start a fresh ease from its own
			// position.
			this.BounceStartTime = 0;
			
			this.MouseLocationAtDown = Input.mousePosition;
			this.TimeAtMouseDown = Time.time;
			
			
			
			this.TrackMouse = true;
		}
		
		if(!Shared.InputEnabled || !Input.GetMouseButton(0))
		{
			float offset = this.Offset;
			
			
			
			if(Shared.InputEnabled && Input.GetMouseButtonUp(0))
			{
				float t = Time.time - this.LastMouseVelocityTime;
				
				// No velocity sample in the last 0.3 seconds means the pointer had stopped, so the
				// release does not fling.
				if(t > 0.3f)
				{
					this.LastMouseVelocity = 0;
				}
				
				if(this.TrackMouse)
				{
					this.TrackMouse = false;
					
					
					
					Vector3 pos = this.TheCamera.ScreenToWorldPoint(Input.mousePosition);
					Vector3 posStart = this.TheCamera.ScreenToWorldPoint(this.MouseLocationAtDown);
					
					Vector3 diff = pos - posStart;
					
					t = Time.time - this.TimeAtMouseDown;
					// A press that moved under 2 world units within 1 second counts as a tap: the
					// tapped point's coordinate in this transform's space picks the item, e.g.
					// local 52 with spacing 25 selects item 2 and sets offset -50.
					if(diff.magnitude < 2 && t < 1 && this.Items.Length > 1)
					{
						this.LastMouseVelocity = 0;
						
						if(this.Direction == Directions.Horizontal)
						{
							offset = -this.transform.InverseTransformPoint(pos).x;
						}
						else
						{
							offset = -this.transform.InverseTransformPoint(pos).y;
						}
						
						float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
						float sep = size / (this.Items.Length - 1);
						
						int i = Mathf.RoundToInt(-offset / sep);
						
						if(i < 0) i = 0;
						if(i >= this.Items.Length) i = this.Items.Length - 1;
						
						offset = -i * sep;
						
					}
					
				}
			}
			
			// Coasting stops at a bounced limit; otherwise Friction shrinks the speed toward zero
			// without crossing it, so 300 units/s with Friction 100 coasts for 3 seconds.
			if(this.LastMouseVelocity != 0)
			{
				offset += this.LastMouseVelocity * Time.deltaTime;
				
				if(offset < this.BouncedMin)
				{
					offset = this.BouncedMin;
					this.LastMouseVelocity = 0;
				}
				else if(offset > this.BouncedMax)
				{
					offset = this.BouncedMax;
					this.LastMouseVelocity = 0;
				}
				
				if(this.LastMouseVelocity < 0)
				{
					this.LastMouseVelocity += Time.deltaTime * Friction;
					
					if(this.LastMouseVelocity > 0) this.LastMouseVelocity = 0;
				}
				else if(this.LastMouseVelocity > 0)
				{
					this.LastMouseVelocity -= Time.deltaTime * Friction;	
					
					if(this.LastMouseVelocity < 0) this.LastMouseVelocity = 0;
				}
			}
				
			
			// Eases from where the overshoot was first seen to the limit over 0.3 seconds; e.g.
			// from -5 toward 0, 0.15 seconds in gives -2.5.
			if(offset < this.MinScroll)
			{
				if(this.BounceStartTime == 0)
				{
					this.BounceStartTime = Time.time;
					this.BounceStart = offset;
				}
				
				float t = Time.time - this.BounceStartTime;
				
				float a = t / 0.3f;
				if(a > 1) a = 1;
				
				offset = Mathf.Lerp(this.BounceStart, this.MinScroll, a);
			}
			else if(offset > this.MaxScroll)
			{
				if(this.BounceStartTime == 0)
				{
					this.BounceStartTime = Time.time;
					this.BounceStart = offset;
				}
				
				float t = Time.time - this.BounceStartTime;
				
				float a = t / 0.3f;
				if(a > 1) a = 1;
				
				offset = Mathf.Lerp(this.BounceStart, this.MaxScroll, a);
			}
			
			this.Offset = offset;
		}
		else
		{
			// A press that began outside Target is ignored for as long as it is held.
			if(!this.TrackMouse) return;
			
			float diff;
			
			if(this.Direction == Directions.Vertical)
			{
				diff = p.y - this.LastMousePos.y;
			}
			else
			{
				diff = p.x - this.LastMousePos.x;
			}
			
			
			float offset = this.Offset;
			
			offset += diff;
			
			if(offset < this.BouncedMin)
			{
				offset = this.BouncedMin;
			}
			else if(offset > this.BouncedMax)
			{
				offset = this.BouncedMax;
			}
			
			this.Offset = offset;
			
			
			this.LastMousePos = p;
			
			
			if(this.Direction == Directions.Vertical)
			{
				diff = p.y - this.LastMouseVelocityPos.y;
			}
			else
			{
				diff = p.x - this.LastMouseVelocityPos.x;
			}
			
			// Speed is resampled only after moving more than MinVelocityRecalcMovementAmount; e.g.
			// 3 units over 0.1 seconds with VelocitySpeed 1 gives 30 units/s.
			if(Mathf.Abs(diff) > this.MinVelocityRecalcMovementAmount)
			{
				float t = Time.time - this.LastMouseVelocityTime;
				
				this.LastMouseVelocity = diff / t * this.VelocitySpeed;
			
				this.LastMouseVelocityPos = this.LastMousePos;
				this.LastMouseVelocityTime = Time.time;
			}
		}
		
		if(this.Items != null && this.Items.Length > 1)
		{
			float size = Mathf.Abs(this.MaxScroll - this.MinScroll);
			float sep = size / (this.Items.Length - 1);
			
			int Selected = Mathf.RoundToInt(-this.Offset / sep);
			
			if(Selected < 0) Selected = 0;
			if(Selected >= this.Items.Length) Selected = this.Items.Length - 1;
			
			for(int i = 0; i < this.Items.Length; i ++)
			{
				Transform t = this.Items[i];
				
				Vector3 s;
				
				if(i == Selected)
				{					
					s = new Vector3(this.SelectedZoom, this.SelectedZoom, 1);
				}
				else
				{
					s = new Vector3(this.OtherZoom, this.OtherZoom, 1);
				}
				
				
				// Scales change at 5 times the zoom gap per second, so switching between the two
				// zooms takes 0.2 seconds.
				float diff = this.SelectedZoom - this.OtherZoom;
				
				float speed = 5 * diff;
				
				t.localScale = Vector3.MoveTowards(t.localScale, s, Time.deltaTime * speed);
			}
		}
	}
}
