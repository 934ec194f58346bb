/*
 * Declares OverriddenProperties as a list of strings, unlike the string form in
 * IOverriddenProperties.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Base
{
	public interface IOverridableProperties
	{
		List<string> OverriddenProperties { get; set;}
	}
}
