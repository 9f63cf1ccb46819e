/*
 * Custom yield instruction that holds a coroutine while the given predicate returns true.
 */
using UnityEngine;
using System;

namespace VelmeRel.Game.Garden {
	public class WaitWhile : CustomYieldInstruction {
		
		private Func<bool> m_Predicate;
		
		public override bool keepWaiting {
			get { return m_Predicate(); }
		}
		
		public WaitWhile(Func<bool> predicate) {
			this.m_Predicate = predicate;
		}
	}
}
