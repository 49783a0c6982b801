/*
 * Records the car, head and wheel poses about every 0.1 s of race time, stores them as Base64
 * binary in PlayerPrefs, and later rebuilds them as a legacy Animation clip named Replay. Update
 * samples only while racing, and frames stay in the buffer until Reset clears them. Load returns
 * the stored bytes, and AddReplayClip parses them into curves on a CarReplay.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ReplayManager : MonoBehaviour {

	/// <summary>
	/// One body's pose: local x, local y and z rotation in degrees, written as three floats in the
	/// stream.
	/// </summary>
	private class FrameInfo {
		public float X;
		public float Y;
		public float Rotation;

		public void SaveToStream(BinaryWriter bw) {
			bw.Write(X);
			bw.Write(Y);
			bw.Write(Rotation);
		}

		public void LoadFromStream(BinaryReader br) {
			X = br.ReadSingle();
			Y = br.ReadSingle();
			Rotation = br.ReadSingle();
		}

		public void FromTransform(Transform t){
			X = t.localPosition.x;
			Y = t.localPosition.y;
			Rotation = t.localEulerAngles.z;
		}
	}

	private class Frame {
		public float Time;
		public FrameInfo Car = new FrameInfo();
		public FrameInfo Head = new FrameInfo();
		/// <summary>
		/// The wheel count is not written to the stream, so the reader and the recorder must agree
		/// on it.
		/// </summary>
		public FrameInfo[] Wheels;

		public void SaveToStream(BinaryWriter bw) {
			bw.Write(Time);
			Car.SaveToStream(bw);
			Head.SaveToStream(bw);
			foreach(FrameInfo wheel in Wheels){
				wheel.SaveToStream(bw);
			}
		}

		/// <summary>
		/// Fills the Wheels array the caller has already sized, creating new entries for each
		/// frame.
		/// </summary>
		public void LoadFromStream(BinaryReader br) {
			Time = br.ReadSingle();
			Car.LoadFromStream(br);
			Head.LoadFromStream(br);
			for(int i = 0 ; i < Wheels.Length; ++i) {
				FrameInfo wheel = new FrameInfo();
				Wheels[i] = wheel;
				wheel.LoadFromStream(br);
			}
		}
	}

	private class ReplayCurves {
		public AnimationCurve X = new AnimationCurve();
		public AnimationCurve Y = new AnimationCurve();
		public AnimationCurve RotationX = new AnimationCurve();
		public AnimationCurve RotationY = new AnimationCurve();
		public AnimationCurve RotationZ = new AnimationCurve();
		public AnimationCurve RotationW = new AnimationCurve();

		public void AddFrame(float time, FrameInfo frame) {
			X.AddKey(time, frame.X);
			Y.AddKey(time, frame.Y);

			// The z angle is turned into quaternion components so the clip can drive localRotation
			// directly.
			Quaternion rot = Quaternion.Euler(0, 0, frame.Rotation);
			RotationX.AddKey(time, rot.x);
			RotationY.AddKey(time, rot.y);
			RotationZ.AddKey(time, rot.z);
			RotationW.AddKey(time, rot.w);
		}

		public void AddToClip(string relativePath, AnimationClip clip) {
			clip.SetCurve(relativePath, typeof(Transform), "localPosition.x", X);
			clip.SetCurve(relativePath, typeof(Transform), "localPosition.y", Y);
			clip.SetCurve(relativePath, typeof(Transform), "localRotation.x", RotationX);
			clip.SetCurve(relativePath, typeof(Transform), "localRotation.y", RotationY);
			clip.SetCurve(relativePath, typeof(Transform), "localRotation.z", RotationZ);
			clip.SetCurve(relativePath, typeof(Transform), "localRotation.w", RotationW);
		}
	}

	private class Replay {
		public ReplayCurves Car = new ReplayCurves();
		public ReplayCurves Head = new ReplayCurves();
		public ReplayCurves[] Wheels;

		public Replay(int wheelCount) {
			Wheels = new ReplayCurves[wheelCount];
			for(int i = 0; i < wheelCount; ++i){
				Wheels[i] = new ReplayCurves();
			}
		}

		public void AddFrame(Frame frame) {
			Car.AddFrame(frame.Time, frame.Car);
			Head.AddFrame(frame.Time, frame.Head);
			for(int i = 0 ; i < Wheels.Length; ++i) {
				Wheels[i].AddFrame(frame.Time, frame.Wheels[i]);
			}
		}

		public void AddToClip(AnimationClip clip) {
			Car.AddToClip(string.Empty, clip);
			// These curve paths expect the car root, a child named Head and children named Wheel1
			// to WheelN.
			Head.AddToClip("Head", clip);
			for(int i = 0; i < Wheels.Length; ++i) {
				Wheels[i].AddToClip("Wheel" + (i + 1), clip);
			}
		}
	}

	private float LastSaveFrameRaceTime;
	private List<Frame> SaveFrames = new List<Frame>();
	private float SaveFrameRate = 0.1f;

	void Update () {
		if(!Shared.Racing) {
			return;
		}
		// The first frame is taken at once; later ones once race time reaches the last sample plus
		// 0.1 s, e.g. after a sample at 1.00 the next is the first frame at 1.10 or later.
		if(SaveFrames.Count > 0 && Shared.RaceTime < LastSaveFrameRaceTime + SaveFrameRate){
			return;
		}
		LastSaveFrameRaceTime = Shared.RaceTime;
		Frame frame = new Frame();
		SaveFrames.Add(frame);
		frame.Time = Shared.RaceTime;
		frame.Car.FromTransform(Shared.Car.transform);
		frame.Head.FromTransform(Shared.Car.HeadTransform);
		frame.Wheels = new FrameInfo[Shared.Car.Wheels.Length];
		for(int i = 0; i < Shared.Car.Wheels.Length; ++i){
			Transform wheel = Shared.Car.Wheels[i];
			FrameInfo info = new FrameInfo();
			frame.Wheels[i] = info;
			info.FromTransform(wheel);
		}
	}

	public void Save(int vehicle, int track){
		if(SaveFrames.Count == 0){
			return;
		}
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		SaveToStream(bw);
		// The key is Replay{track}v{vehicle}; Load takes its arguments in the other order but
		// builds the same key.
		PlayerPrefs.SetString("Replay" + track + "v" + vehicle, Convert.ToBase64String(ms.ToArray()));
		PlayerPrefs.Save();
	}

	public void SaveToStream(BinaryWriter bw){
		// Format: the frame count as Int32, then for each frame its time and the car, head and
		// wheel poses as floats.
		bw.Write(SaveFrames.Count);
		foreach(Frame frame in SaveFrames){
			frame.SaveToStream(bw);
		}
	}

	public static MemoryStream Load(int track, int vehicle){
		string b64 = PlayerPrefs.GetString("Replay" + track + "v" + vehicle);
		// If nothing is stored under the key, this throws rather than returning an empty stream.
		if(b64 == string.Empty){
			throw new Exception("No replay");
		}
		return new MemoryStream(Convert.FromBase64String(b64));
	}

	public static void AddReplayClip(CarReplay car, MemoryStream ms){
		BinaryReader br = new BinaryReader(ms);
		int count = br.ReadInt32();
		Replay replay = new Replay(car.Wheels.Length);
		// One Frame is reused for every record; AddFrame copies its float values into curve keys,
		// so later reads do not change earlier keys.
		Frame frame = new Frame();
		frame.Wheels = new FrameInfo[car.Wheels.Length];
		while(count-- > 0) {
			frame.LoadFromStream(br);
			replay.AddFrame(frame);
		}

		AnimationClip clip = new AnimationClip();
		clip.legacy = true;
		replay.AddToClip(clip);
		// Makes consecutive quaternion keys take the shorter path, so the rotation does not flip
		// between samples.
		clip.EnsureQuaternionContinuity();
		car.GetComponent<Animation>().AddClip(clip, "Replay");
	}

	public void Reset() {
		SaveFrames.Clear();
	}
}
