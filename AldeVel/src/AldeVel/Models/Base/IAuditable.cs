/*
 * Declares creation and modification timestamps, each paired with a user string.
 */
using System;

namespace AldeVel.Models.Base
{
	public interface IAuditable
	{
		DateTimeOffset CreatedDate { get; set; }
		string CreateUser { get; set; }
		DateTimeOffset ModifiedDate { get; set; }
		string ModifiedUser { get; set; }
	}
}
