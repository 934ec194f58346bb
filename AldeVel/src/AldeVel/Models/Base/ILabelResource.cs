/*
 * Declares a settable list of strings named PrivateLabels for implementing models.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Base
{
	public interface ILabelResource
	{
		List<string> PrivateLabels { get; set; }
	}
}
