/*
 * Serializable pair of an HTML string and a page title; like AdditionalToken it declares no key,
 * table name or default sort, so it works as a plain value holder.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Infos
{
	//------------------------------------------------------
	//
	//  Class: PrintInfo
	//
	//------------------------------------------------------
	[Serializable]
	public class Print : Unibase.Platform.Data.BaseInfo
	{
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------

		//------------------------------------
		//
		//  Property: Html
		//
		//------------------------------------
		public string Html {
			get;set;
		}
		//------------------------------------
		//
		//  Property: PageTitle
		//
		//------------------------------------
		public string PageTitle {
			get;set;
		}
	}
}
