/*
 * Declares a read-only lookup of database versions keyed by an integer order, and the details each
 * version exposes: record type, file location, table name, URI and version number.
 */
using System;

namespace VelraDor.Interfaces
{
	/// <summary>
	/// Looks up database versions by their order.
	/// </summary>
	public interface IDBVersions
	{
		int CurrentOrder { get; }

		IDBVersion Current { get; }

		IDBVersion GetVersion(int order);
	}


	public interface IDBVersion
	{
		Type RecordType { get; }
		string Name { get; }
		string Extension { get; }
		string Path { get; }
		string LocationTableName { get; }
		string URI { get; }
		int Order { get; }
		int Version { get; }

		Boolean HasSchemaChanges { get; }
	}
}
