/*
 * Unity component holding a TDPCmd and an empty, overridable Activate method.
 */
using UnityEngine;

namespace DraviDex
{
	public class Button : MonoBehaviour
	{
		public TDPCmd cmd;
		public virtual void Activate()
		{

		}	
	}
}
