/*
 * Carries an additional token's id, token text and TemplateId, matching the three columns of
 * AdditionalTokenEntity.
 */
namespace Galmelio.Communication.Infos
{
	//------------------------------------------------------
	//
	//  Class: AdditionalTokenInfo
	//
	//------------------------------------------------------
	public class AdditionalToken : Unibase.Platform.Data.BaseInfo
	{
		/// <summary>
		/// Names the three properties; unlike CopyItem and Template this class does not implement
		/// IInfo and declares no __TableName or default sort.
		/// </summary>
		public enum Property
		{
			AdditionalTokenId,
			Token,
			TemplateId
		}
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------
		//------------------------------------
		//
		//  Property: AdditionalTokenId
		//
		//------------------------------------
		public long AdditionalTokenId {
			get;set;
		}
		//------------------------------------
		//
		//  Property: Token
		//
		//------------------------------------
		public string Token {
			get;set;
		}
		//------------------------------------
		//
		//  Property: TemplateId
		//
		//------------------------------------
		public long TemplateId {
			get;set;
		}
	}
}
