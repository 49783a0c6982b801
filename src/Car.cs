/*
 * Drives a 2D car through a wheel-joint motor, with a simulated engine and three automatic gears,
 * and pays coins for stunts. Awake builds the gears and sets suspension damping, centre of mass
 * and RPM climb rate from the upgrade levels in Shared. Each FixedUpdate turns the drive wheel's
 * spin into speed and averages RPM and speed over rolling windows for the engine pitch and the two
 * needles. It then picks a gear, powers or frees the motor, and checks for air time and flips.
 * DriveWheel sets DriveWheelOnGround and WheelsOnGround; body contact with the ground is tracked
 * here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Car : MonoBehaviour
{
	/// <summary>
	/// One gear holds the torque cap it allows and the factor that turns wheel RPM into engine RPM.
	/// Lower gears get a larger ratio and more torque.
	/// </summary>
	private class Gear
	{
		public float MaxMotorForce;
		public float Ratio;
	}
	
	/// <summary>
	/// The quadrant that the body's z rotation falls in; a flip is a full sequence of these.
	/// </summary>
	private enum FlipAngles
	{
		Right,
		Up,
		Left,
		Down
	}
	
	/// <summary>
	/// The shift loop only reconsiders the gear once the averaged RPM reaches UpShiftRPM or drops
	/// to DownShiftRPM.
	/// </summary>
	private const float UpShiftRPM = 5800;
	private const float DownShiftRPM = 3000;
	private const float MaxRPM = 6200;
	private const float MinRPM = 800;
	private const float RPMDecreaseRate = 6000;
	/// <summary>
	/// Seconds between pushes into the RPM and speed sample windows.
	/// </summary>
	private const float SampleRate = 0.05f;
	private const float MinRPMIncreaseRate = 6000;
	private const float MaxRPMIncreaseRate = 18000;
	/// <summary>
	/// How far TireLevel lowers the centre of mass, from level 0 to level 10.
	/// </summary>
	private const float MinCenterOfMass = 0f;
	private const float MaxCenterOfMass = 1f;
	/// <summary>
	/// Multiplier applied to gear torque and divided into gear ratios, set by the weakest
	/// drivetrain level.
	/// </summary>
	private const float MinGearPower = 1;
	private const float MaxGearPower = 1.5f;
	private const float MinDamp = 0.3f;
	private const float MaxDamp = 1;
	
	/// <summary>
	/// Starts at the minimum. Awake raises it with EngineLevel.
	/// </summary>
	private float RPMIncreaseRate = MinRPMIncreaseRate;
	
	public bool Accelerate;
	public bool Brake;
	public WheelJoint2D DriveWheel;
	public Rigidbody2D DriveWheelBody;
	public CircleCollider2D DriveWheelCollider;
	public Transform HeadTransform;
	public float AirControl = 10000;
	public ParticleSystem TurfParticles;
	public ParticleSystem TurfParticles2;
	public Transform[] Wheels;
	/// <summary>
	/// Any value above zero lowers the centre of mass by a further 0.5.
	/// </summary>
	public int CenterOfMassAdjustment;

	private float EngineRPM = 0;
	/// <summary>
	/// Rolling windows of the last ten samples, oldest first. They are averaged together with the
	/// current value.
	/// </summary>
	private float[] RPMSamples = new float[10];
	private float[] KMPHSamples = new float[10];
	private float LastSampletime;
	
	private List<Gear> Gears = new List<Gear>();
	private int CurrentGearIndex = 0;
	
	/// <summary>
	/// Time the current jump began; it is 0 while anything touches the ground.
	/// </summary>
	private float TimeJumpStarted;
	/// <summary>
	/// These hold the times the Big Air, front flip and back flip labels were shown, with 0 meaning
	/// none is showing. A nonzero value also blocks that award until it is cleared 2 seconds later.
	/// </summary>
	private float BigAirTime;
	private float FrontFlipTime;
	private float BackFlipTime;
	/// <summary>
	/// The last five distinct rotation quadrants, newest last, used to detect a full turn.
	/// </summary>
	private FlipAngles[] PriorFlipAngles = new FlipAngles[5];
	private bool BodyOnGround;
	
	/// <summary>
	/// Ranges from 0 to 1 as horizontal speed goes from 0 to 20 or more.
	/// </summary>
	public float CameraZoomOut {get; set;}
	
	public bool DriveWheelOnGround {get; set;}
	
	public int WheelsOnGround {get; set;}
	
	void Awake()
	{
		CameraZoomOut = 0f;
		
		DriveWheelOnGround = false;
		
		for (int a = 0; a < PriorFlipAngles.Length; a++)
			PriorFlipAngles[a] = FlipAngles.Right;
		
		// Upgrade levels are scaled as 0 to 10 and Mathf.Lerp clamps the result. Level 5 gives an
		// RPM climb of 12000 per second.
		RPMIncreaseRate = Mathf.Lerp(MinRPMIncreaseRate, MaxRPMIncreaseRate, Shared.EngineLevel / 10f);
		// Level 5 gives a damping ratio of 0.65 on every WheelJoint2D on this object.
		float damp = Mathf.Lerp(MinDamp, MaxDamp, Shared.SuspensionLevel / 10f);
		WheelJoint2D[] joints = GetComponents<WheelJoint2D>();
		for (int a = 0; a < joints.Length; a++)
		{
			// JointSuspension2D is a struct, so the copy must be edited and then assigned back.
			JointSuspension2D suspension = joints[a].suspension;
			suspension.dampingRatio = damp;
			joints[a].suspension = suspension;
		}
		
		Vector2 comAdjustment = GetComponent<Rigidbody2D>().centerOfMass;
		// TireLevel 10 moves the centre of mass down by 1 unit.
		comAdjustment.y -= Mathf.Lerp(MinCenterOfMass, MaxCenterOfMass, Shared.TireLevel / 10f);
		if (CenterOfMassAdjustment > 0)
			comAdjustment.y -= 0.5f;
		GetComponent<Rigidbody2D>().centerOfMass = comAdjustment;

		// Gear strength follows the weakest of the three levels. Example: levels 4, 8 and 6 give
		// gearPower 1.2.
		int lowestLevel = Mathf.Min(Shared.GearLevel, Shared.TireLevel, Shared.SuspensionLevel);
		float gearPower = Mathf.Lerp(MinGearPower, MaxGearPower, lowestLevel / 10f);
		
		// With gearPower 1.2, first gear gets torque 24000 and ratio 15, second 18000 and 8.33,
		// third 12000 and 5.
		Gear gear = new Gear();
		gear.MaxMotorForce = 20000 * gearPower;
		gear.Ratio = 18.0f / gearPower / MinGearPower;

		// Gears must be added lowest first, because the shift loop takes the first one that stays
		// under UpShiftRPM.
		Gears.Add(gear);
		
		gear = new Gear();
		gear.MaxMotorForce = 15000 * gearPower;
		gear.Ratio = 10.0f / gearPower / MinGearPower;

		Gears.Add(gear);
		
		gear = new Gear();
		gear.MaxMotorForce = 10000 * gearPower;
		gear.Ratio = 6.0f / gearPower / MinGearPower;
		
		Gears.Add(gear);
	}
	
	void FixedUpdate()
	{
		// angularVelocity is in degrees per second, so /360*60 gives revolutions per minute.
		// Accelerate drives the motor with a negative speed, so forward travel reads negative
		// here.
		float drivewheelRPM = DriveWheelBody.angularVelocity / 360f * 60f;
		float circumference = DriveWheelCollider.radius * 2f * Mathf.PI;
		float metersPerMinute = Mathf.Abs(drivewheelRPM) * circumference;
		// Example: 600 RPM on a wheel of radius 0.5 covers about 1885 metres per minute, about 113
		// km/h.
		float kmph = metersPerMinute * 60f / 1000f;
		
		CameraZoomOut = Mathf.Clamp(Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x), 0, 20) / 20f;
		
		// The current value plus ten samples gives eleven values, hence the divide by Length + 1.
		float avgRPM = EngineRPM;
		for (int a = 0; a < RPMSamples.Length; a++)
			avgRPM += RPMSamples[a];
		avgRPM /= (RPMSamples.Length + 1);
		
		float avgKPH = kmph;
		for (int a = 0; a < KMPHSamples.Length; a++)
			avgKPH += KMPHSamples[a];
		avgKPH /= (KMPHSamples.Length + 1);
		
		float rpmSpan = (MaxRPM - MinRPM);
		// This gives 0 at MinRPM and 1 at MaxRPM, which maps onto a pitch between 0.3 and 0.7.
		float EngineSoundVolume = ((avgRPM - MinRPM) / rpmSpan);
		Shared.Instance.Engine.pitch = Mathf.Lerp(0.3f, 0.7f, EngineSoundVolume);

		Vector3 needleAngle = Shared.Instance.RPMNeedle.localEulerAngles;
		// At 3500 RPM the needle sits at 0 degrees, and every 22.12 RPM turns it one degree
		// clockwise; 6200 RPM gives about -122. The needle turns at most 226 degrees per second.
		needleAngle.z = Mathf.MoveTowardsAngle(needleAngle.z, (avgRPM - 3500) / -22.12389f, Time.deltaTime * 226f);
		Shared.Instance.RPMNeedle.localEulerAngles = needleAngle;
		
		needleAngle = Shared.Instance.KMPHNeedle.localEulerAngles;
		// At 50 km/h the needle sits at 0 degrees, with 0.44 km/h per degree, so 0 km/h gives
		// about 113.6 degrees.
		needleAngle.z = Mathf.MoveTowardsAngle(needleAngle.z, (avgKPH - 50f) / -0.44f, Time.deltaTime * 226f);
		Shared.Instance.KMPHNeedle.localEulerAngles = needleAngle;
		
		// Wheel RPM times 5, times the gear ratio, is the engine RPM the wheel speed demands in
		// that gear.
		float wheelRPM = Mathf.Abs(drivewheelRPM) * 5f;
		Gear currentGear;
		float requiredRPM = 0;
		
		int oldGearIndex = CurrentGearIndex;
		
		// Positive wheel spin is the direction opposite to what Accelerate drives, and it always
		// uses first gear.
		if (drivewheelRPM > 0)
		{
			CurrentGearIndex = 0;
			currentGear = Gears[CurrentGearIndex];
			requiredRPM = wheelRPM * currentGear.Ratio;
		}
		else
		{
			currentGear = Gears[CurrentGearIndex];
			requiredRPM = wheelRPM * currentGear.Ratio;
			// Between 3000 and 5800 the gear stays where it is. Outside that band, the lowest gear
			// whose demanded RPM is under 5800 is taken. Example with ratios 15, 8.33 and 5: wheel
			// RPM 500 demands 7500 in first and 4167 in second, so second is chosen.
			if (avgRPM >= UpShiftRPM || avgRPM <= DownShiftRPM)
			{
				for (CurrentGearIndex = 0; CurrentGearIndex < Gears.Count; CurrentGearIndex++)
				{
					currentGear = Gears[CurrentGearIndex];
					requiredRPM = wheelRPM * currentGear.Ratio;
					if (requiredRPM < UpShiftRPM)
						break;
				}
				// If even top gear demands 5800 or more, the loop runs past the end, so the index
				// steps back to the last gear.
				if (CurrentGearIndex == Gears.Count)
					CurrentGearIndex--;
			}
		}
		
		// A gear change refills the RPM window, so the average jumps to the new value instead of
		// trailing behind it.
		bool gearChanged = CurrentGearIndex != oldGearIndex;
		
		bool idle = false;

		// The engine falls toward MinRPM and shows N when reversing left of x = 0, out of fuel,
		// finished, with both or no pedals, or when the pressed pedal works against the wheel's
		// current spin.
		if ((transform.localPosition.x < 0 && drivewheelRPM > 0) || Shared.OutOfFuel || Shared.RaceFinished || (Accelerate == Brake) || (drivewheelRPM < 0 && Brake || drivewheelRPM > 0 && Accelerate))
		{
			EngineRPM -= RPMDecreaseRate * Time.deltaTime;
			if (EngineRPM < MinRPM)
				EngineRPM = MinRPM;
			Shared.Instance.GearText.text = "N";
			idle = true;
		}
		else
		{
			// Engine RPM first drops to at most 1000 above what the wheels demand. It then climbs
			// at RPMIncreaseRate, capped at MaxRPM.
			if (requiredRPM + 1000 < EngineRPM)
				EngineRPM = requiredRPM + 1000;
			EngineRPM += RPMIncreaseRate * Time.deltaTime;
			if (EngineRPM > MaxRPM)
				EngineRPM = MaxRPM;
			if (Brake)
				Shared.Instance.GearText.text = "R";
			else
				Shared.Instance.GearText.text = (CurrentGearIndex + 1).ToString();
		}
		
		if (transform.localPosition.x < 0f && drivewheelRPM > 0) // Avoid the car flying back at the start
		{
			JointMotor2D motor = DriveWheel.motor;
			motor.maxMotorTorque = currentGear.MaxMotorForce;
			motor.motorSpeed = 0;
			DriveWheel.motor = motor;
		}
		else
		if ((!Accelerate && !Brake) || Shared.OutOfFuel || Shared.RaceFinished || ((drivewheelRPM < 0 && Accelerate || drivewheelRPM > 0 && Brake) && EngineRPM < requiredRPM))
		{
			// Let the wheel roll free
			DriveWheel.useMotor = false;
		}
		else
		{
			// This reverses the wheel-RPM conversion and then changes units to degrees per second.
			// Example: 6000 RPM at ratio 15 gives 80 wheel RPM, which is 480 degrees per second.
			// When idle, the speed stays 0 at full gear torque.
			float motorSpeed = 0;

			if (!idle)
			{
				float engineRPM = (EngineRPM / currentGear.Ratio);
				float interimRPM = engineRPM / 5f;
				float interimMPM = interimRPM / 60f * 360f;
				
				if (Accelerate)
					motorSpeed = -interimMPM;
				else
					motorSpeed = interimMPM;
			}
			
			JointMotor2D motor = DriveWheel.motor;
			motor.maxMotorTorque = currentGear.MaxMotorForce;
			motor.motorSpeed = motorSpeed;
			DriveWheel.motor = motor;
		}
		
		// In the air the pedals tilt the body: Accelerate adds positive torque and Brake negative
		// torque.
		if (!DriveWheelOnGround)
		{
			if (Accelerate)
				GetComponent<Rigidbody2D>().AddTorque(AirControl);
			if (Brake)
				GetComponent<Rigidbody2D>().AddTorque(-AirControl);
		}

		// Turf sprays only below 40 km/h under power while the drive wheel touches Ground, with
		// one system for each spin direction.
		TurfParticles.enableEmission = (DriveWheelOnGround && !idle && DriveWheel.useMotor && kmph < 40 && drivewheelRPM < 0);
		TurfParticles2.enableEmission = (DriveWheelOnGround && !idle && DriveWheel.useMotor && kmph < 40 && drivewheelRPM > 0);
		TurfParticles.startSize = UnityEngine.Random.Range(0.1f, 0.4f);
		TurfParticles2.startSize = TurfParticles.startSize;
		
		// A gear change fills the RPM window with the current RPM. Otherwise, every 0.05 seconds
		// both windows shift left and take the newest value at the end.
		if (gearChanged || Time.time > LastSampletime + SampleRate)
		{
			if (gearChanged)
			{
				for (int a = 0; a < RPMSamples.Length; a++)
					RPMSamples[a] = EngineRPM;
			}
			else
			{
				for (int a = 0; a < RPMSamples.Length - 1; a++)
					RPMSamples[a] = RPMSamples[a + 1];
				RPMSamples[RPMSamples.Length - 1] = EngineRPM;
			}
			
			for (int a = 0; a < KMPHSamples.Length - 1; a++)
				KMPHSamples[a] = KMPHSamples[a + 1];
			KMPHSamples[KMPHSamples.Length - 1] = kmph;
			LastSampletime = Time.time;
		}
		
		// Air time counts only while no wheel and not the body touches ground or bridge.
		if (WheelsOnGround == 0 && !BodyOnGround) // All wheels are off the ground
		{
			if (TimeJumpStarted == 0)
				TimeJumpStarted = Time.time;
			else
			{
				float airTime = Time.time - TimeJumpStarted;
				// After more than 1 second in the air, the award fires whenever BigAirTime is 0
				// and the run is still live.
				if (airTime > 1f && BigAirTime == 0 && !Shared.Dead && !Shared.OutOfFuel && !Shared.RaceFinished)
				{
					BigAirTime = Time.time;
					Shared.Instance.BigAir.GetComponent<TextMesh>().text = "Big Air\n+" + Shared.Instance.CoinsPerBigAir.ToString("n0");
					Shared.Instance.BigAir.gameObject.SetActive(true);
					Shared.CoinsThisRace += Shared.Instance.CoinsPerBigAir;
					Shared.TotalCoins += Shared.Instance.CoinsPerBigAir;
					Shared.Instance.PlayCamera();
				}
			}
		}
		else
			TimeJumpStarted = 0f;
		
		if (BigAirTime != 0)
		{
			float show = Time.time - BigAirTime;
			if (show > 2)
			{
				BigAirTime = 0;
				Shared.Instance.BigAir.gameObject.SetActive(false);
			}
		}
		
		FlipAngles currentFlipAngle;
		
		// Angles are read in the range 0 to 360. Within 45 degrees of 0 is Right, 45 to 135 is Up,
		// 135 to 225 is Left, and 225 to 315 is Down.
		if (transform.localEulerAngles.z > 315 || transform.localEulerAngles.z < 45)
			currentFlipAngle = FlipAngles.Right;
		else
		if (transform.localEulerAngles.z > 225)
			currentFlipAngle = FlipAngles.Down;
		else
		if (transform.localEulerAngles.z > 135)
			currentFlipAngle = FlipAngles.Left;
		else
			currentFlipAngle = FlipAngles.Up;
			
		// Only a change of quadrant is recorded, so the history holds distinct steps.
		if (PriorFlipAngles[PriorFlipAngles.Length - 1] != currentFlipAngle)
		{
			for (int a = 0; a < PriorFlipAngles.Length - 1; a++)
				PriorFlipAngles[a] = PriorFlipAngles[a + 1];
			PriorFlipAngles[PriorFlipAngles.Length - 1] = currentFlipAngle;
			
			if (currentFlipAngle == FlipAngles.Right)
			{
				// After the shift, entries 0 to 4 run from oldest to newest, ending with the new
				// Right. The sequence Right, Down, Left, Up, Right is a full clockwise turn,
				// counted as a front flip; the reverse order is a back flip.
				if (PriorFlipAngles[0] == FlipAngles.Right && PriorFlipAngles[1] == FlipAngles.Down && PriorFlipAngles[2] == FlipAngles.Left && PriorFlipAngles[3] == FlipAngles.Up)
				{
					if (FrontFlipTime == 0 && !Shared.Dead && !Shared.OutOfFuel && !Shared.RaceFinished)
					{
						FrontFlipTime = Time.time;
						Shared.Instance.FrontFlip.GetComponent<TextMesh>().text = "Flip\n+" + Shared.Instance.CoinsPerFlip.ToString("n0");
						Shared.Instance.FrontFlip.gameObject.SetActive(true);
						Shared.CoinsThisRace += Shared.Instance.CoinsPerFlip;
						Shared.TotalCoins += Shared.Instance.CoinsPerFlip;
						Shared.Instance.PlayCamera();
					}
				}
				else
				if (PriorFlipAngles[0] == FlipAngles.Right && PriorFlipAngles[1] == FlipAngles.Up && PriorFlipAngles[2] == FlipAngles.Left && PriorFlipAngles[3] == FlipAngles.Down)
				{
					if (BackFlipTime == 0 && !Shared.Dead && !Shared.OutOfFuel && !Shared.RaceFinished)
					{
						BackFlipTime = Time.time;
						Shared.Instance.BackFlip.GetComponent<TextMesh>().text = "Back Flip\n+" + Shared.Instance.CoinsPerFlip.ToString("n0");
						Shared.Instance.BackFlip.gameObject.SetActive(true);
						Shared.CoinsThisRace += Shared.Instance.CoinsPerFlip;
						Shared.TotalCoins += Shared.Instance.CoinsPerFlip;
						Shared.Instance.PlayCamera();
					}
				}
			}
		}
		
		// Each label hides 2 seconds after it appears, which also allows its award again.
		if (FrontFlipTime != 0)
		{
			float show = Time.time - FrontFlipTime;
			if (show > 2)
			{
				FrontFlipTime = 0;
				Shared.Instance.FrontFlip.gameObject.SetActive(false);
			}
		}
		
		if (BackFlipTime != 0)
		{
			float show = Time.time - BackFlipTime;
			if (show > 2)
			{
				BackFlipTime = 0;
				Shared.Instance.BackFlip.gameObject.SetActive(false);
			}
		}
	}
	
	void OnCollisionEnter2D(Collision2D coll)
	{
		// This tracks only the body's own contact; DriveWheel counts wheel contact.
		if (coll.collider.tag == "Ground" || coll.collider.tag == "Bridge")
			BodyOnGround = true;
	}
	
	void OnCollisionExit2D(Collision2D coll)
	{
		if (coll.collider.tag == "Ground" || coll.collider.tag == "Bridge")
			BodyOnGround = false;
	}
}
