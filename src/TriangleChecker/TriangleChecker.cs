/*
 * Declares an empty component that adds no data or behaviour.
 */
using UnityEngine;

namespace TriangleChecker
{
	public class TriangleChecker : MonoBehaviour
	{
	}
}
