using System;
using AldeVel.Models.Events;

namespace Valvavel.Contracts.Server
{
	/// <summary>
	/// A data source that the server starts, stops and updates.
	/// </summary>
	public interface IDataSource
	{
		/// <summary>
		/// Unique identifier, the type of data source and the configuration
		/// </summary>
		string Identifier { get; set; }

		string ConnectionIdentifier { get; set;}

		void Start();

		void Stop();

		/// <summary>
		/// The time this data source was last seen.
		/// </summary>
		DateTime LastSeen { get; set; }

		void Update();

		void AddNewEvent(DataSourceEvent dataSourceEvent);
	}
}
