// Stands in for DOTween (DG.Tweening): DOTween, Tween, Tweener, Ease and the tween settings the game calls.
// Tweens run with the frame loop (UnityEngine.Engine.onTweenUpdate) and end exactly at their target value.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	// Linear and DOTween's default, OutQuad
	public enum Ease { Linear, OutQuad }

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();

		internal static void add(Tween t) {
			// hook the frame loop once (again if it was cleared)
			Engine.onTweenUpdate -= update;
			Engine.onTweenUpdate += update;
			tweens.Add(t);
		}

		// pauses every running tween; returns how many were paused
		public static int PauseAll() {
			int n = 0;
			foreach (Tween t in tweens) {
				if (t.active && t.playing) { t.playing = false; n++; }
			}
			return n;
		}

		// kills the tweens of a target; returns how many were killed
		internal static int kill(UnityEngine.Object target, bool complete) {
			int n = 0;
			foreach (Tween t in tweens.ToArray()) {
				if (t.active && (object)t.target == (object)target) { t.Kill(complete); n++; }
			}
			tweens.RemoveAll(t => !t.active);
			return n;
		}

		static void update() {
			float dt = Time.deltaTime;
			foreach (Tween t in tweens.ToArray()) {
				if (t.active) t.step(dt);
			}
			tweens.RemoveAll(t => !t.active);
		}
	}

	public class Tween
	{
		internal UnityEngine.Object target;
		internal float duration, elapsed;
		internal int loops = 1, loopsDone;
		internal Ease ease = Ease.OutQuad;
		internal bool active = true, playing = true, started;
		internal TweenCallback onComplete;
		internal Action begin;          // reads the start value, at the first update
		internal Action<float> apply;   // sets the value at eased progress 0..1

		public bool IsActive() { return active; }

		// jumps to the end value and completes (OnComplete runs)
		public void Complete() {
			if (!active) return;
			start();
			apply(1f);
			finish();
		}

		public void Kill(bool complete = false) {
			if (complete) Complete();
			else active = false;
		}

		void start() {
			if (!started) { started = true; begin(); }
		}

		void finish() {
			active = false;
			if (onComplete == null) return;
			try { onComplete(); }
			catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback: " + e); }
		}

		internal void step(float dt) {
			if (target == null) { active = false; return; }  // its object was destroyed
			if (!playing) return;
			start();
			elapsed += dt;
			if (elapsed >= duration) {
				loopsDone++;
				if (loops >= 0 && loopsDone >= loops) { apply(1f); finish(); return; }
				elapsed = duration > 0f ? elapsed % duration : 0f;  // restart loop
			}
			apply(eased(duration > 0f ? elapsed / duration : 1f));
		}

		float eased(float p) {
			return ease == Ease.Linear ? p : p * (2f - p);
		}
	}

	public class Tweener : Tween
	{
		internal static Tweener create(UnityEngine.Object target, float duration, Action begin, Action<float> apply) {
			Tweener t = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
			DOTween.add(t);
			return t;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

		// loops: how many times it plays; -1 = forever (each loop restarts from the start value)
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}
}
