/*
 * Unity property attribute that stores the enum type used to draw a flags field.
 */
using UnityEngine;
using System;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute(Type inType) 
	{
		propType = inType;
	}

	public Type propType;
}
