/*
 * Typed read and write helpers for DataRow cells that translate DBNull to and from null, a
 * LINQ-ready view of a table's rows, and generation of negative temporary IdObjeto values for new
 * rows. Every Field2 overload funnels into the index-and-version form, so the null handling lives
 * in one place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Data
{
	public static class
	DataRowExtensions
	{
		#region Typed Field Accessors

		public static T
		Field2<T>(
			  this DataRow row
			, int columnIndex
		) {
			return Field2<T>( row, columnIndex , DataRowVersion.Default );
		}

		public static T
		Field2<T>(
			  this DataRow row
			, int columnIndex
			, DataRowVersion version
		) {
			var value = row[columnIndex, version];

			// On DBNull, a plain value type such as int throws StrongTypingException, while
			// reference types and Nullable<> types get default; e.g. Field2<int?> yields null.
			if ( value == DBNull.Value ) {
				var valueType = typeof( T );
				var nullableGenericType = valueType.IsGenericType ? valueType.GetGenericTypeDefinition() : null;

				if ( valueType.IsValueType
				     && ( nullableGenericType == null || nullableGenericType != typeof( Nullable < > ) )
				) {
					throw new StrongTypingException( "Cannot get strong typed value since it is DB null. Please use a nullable type." );
				}

				return default( T );
			}

			// This is an unboxing cast, so the stored type must match T exactly: a long cell read
			// as int throws InvalidCastException.
			return (T)value;
		}

		public static T
		Field2<T>(
			  this DataRow row
			, string columnName
		) {
			return Field2<T>( row, columnName , DataRowVersion.Default );
		}

		public static T
		Field2<T>(
			  this DataRow row
			, string columnName
			, DataRowVersion version
		) {
			return Field2<T>( row, row.Table.Columns[columnName] , version );
		}

		public static T
		Field2<T>(
			  this DataRow row
			, DataColumn column
		) {
			return Field2<T>( row, column , DataRowVersion.Default );
		}

		public static T
		Field2<T>(
			  this DataRow row
			, DataColumn column
			, DataRowVersion version
		) {
			return Field2<T>( row, row.Table.Columns.IndexOf( column ) , version );
		}

		#endregion Typed Field Accessors

		#region Typed Field Mutators

		public static void
		SetField2<T>(
			  this DataRow row
			, int columnIndex
			, T value
		){
			// A null reference or a Nullable<T> without a value is stored as DBNull.Value, the
			// form Field2 maps back to null.
			if(value != null)
			{
				row[columnIndex] = value;
			}
			else
			{
				row[columnIndex] = DBNull.Value;
			}
		}

		public static void
		SetField2<T>(
			  this DataRow row
			, string columnName
			, T value
		){
			if(value != null)
			{
				row[columnName] = value;
			}
			else
			{
				row[columnName] = DBNull.Value;
			}
		}

		public static void
		SetField2<T>(
			  this DataRow row
			, DataColumn column
			, T value
		){
			if(value != null)
			{
				row[column] = value;
			}
			else
			{
				row[column] = DBNull.Value;
			}
		}

		#endregion Typed Field Mutators

		/// <summary>
		/// The table's rows, as a sequence for LINQ.
		/// </summary>
		public static IEnumerable<DataRow> AsEnumerable2(this DataTable table)
		{
			return table.Rows.Cast<DataRow>();
		}
		
		public static int NewId(this DataTable table)
		{
			try
	        {
				// The result is negative: one below the smallest IdObjeto among live rows, clamped
				// so it starts at -1. For example, live ids 5 and -2 give -3, and an empty table
				// gives -1.
				int idNext = 0;
				if ( table.Rows.Count > 0 ) {   
					var idsObjeto = from dataRow in table.AsEnumerable2() where dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached  select dataRow.Field2<int>("IdObjeto");
					if (idsObjeto.Any()){
						idNext = idsObjeto.Min();
						if (idNext > 0) idNext = 0;
						idNext--;

						// Deleted rows are read through their Original version, since their
						// current values are inaccessible. If a deleted id is at or below the
						// candidate, e.g. -4 against -3, the result moves to -5 so that id is not
						// reused.
						var filasEliminadas = from  dataRow in table.AsEnumerable2() where dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached  select dataRow;
						if(filasEliminadas.Any()){
							int idNextEliminado = (from  dataRow in table.AsEnumerable2() where dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached  select dataRow.Field2<int>("IdObjeto",DataRowVersion.Original)).Min();
							
							if (!(idNextEliminado > idNext))
							 	idNext = idNextEliminado - 1;
						}
					}
					else{
						// This branch is reached when rows exist but none is live. It takes the
						// smallest original id, clamps it to 0 and decrements it.
						idNext = (from  dataRow in table.AsEnumerable2() where dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached  select dataRow.Field2<int>("IdObjeto",DataRowVersion.Original)).Min();
						if (idNext > 0) idNext = 0;
						idNext--;
					}
				}
				else{
					idNext--;
				}
				return idNext;					
			}
	        catch (Exception ex)
	        {
		        throw ex;
	        }            
        }
	}
}
