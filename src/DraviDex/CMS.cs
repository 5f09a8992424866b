/*
 * Unity component whose only member is a public array of TextMesh objects.
 */
using UnityEngine;

namespace DraviDex
{
	public class CMS : MonoBehaviour
	{
		public TextMesh[] txt;


	}
}
