/*
 * Maps one CSV column, named and optionally required, onto objects of type T.
 */
using BrazilGCTools;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase {
	internal interface CSVDataItem<T> {
		string ColName { get; }
		bool Compulsory { get; }
		void SetData(T obj, string value);
	}
}
