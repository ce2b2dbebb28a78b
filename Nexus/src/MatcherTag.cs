/*
 * Pairs a tag's local metadata with the identifier of a remote variable. The pair can be
 * serialized: GetObjectData writes both values under fixed keys, and the protected constructor
 * reads them back under the same keys.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace Nexus 
{
  [Serializable()] 
  public class MatcherTag: ISerializable 
	{
    public MatcherTag(string name, string description, string inType, string outType) {
			_tagMetaData = new TagMetaData(name, description, inType, outType, 1, Transformation.None, null, null);
			// The remote variable starts unset and can only be filled in later through
			// RemoteVariable.
			_opcVariable = null;

    }
		protected MatcherTag(SerializationInfo info, StreamingContext context) 
		{
      if (info == null) {
        throw new ArgumentNullException("info"); 
			} 
		// These key names must match those written in GetObjectData; renaming a key on either side
		// stops previously stored data from loading.
		_tagMetaData =  (TagMetaData)(info.GetValue("tagMetaData", typeof(TagMetaData)));
			_opcVariable =  info.GetString("opcVariable");
    } 
	  // Implement this method to serialize data.
    [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
      if (info == null) {
        throw new ArgumentNullException("info"); 
			}
			info.AddValue("tagMetaData", _tagMetaData, typeof(TagMetaData));
      info.AddValue("opcVariable", _opcVariable);
    }

		public MatcherTag(TagMetaData tag) {
			if (tag == null)
				throw new ArgumentNullException("tag");
			// The null check runs first because Clone would otherwise be called on null; the tag
			// keeps the clone, not the argument itself.
			_tagMetaData = (TagMetaData)tag.Clone();
			_opcVariable = null;
		}
		
		public TagMetaData TagMetaData {
			get { return _tagMetaData; }
			set { _tagMetaData = value; }
		}
		public string RemoteVariable {
			get { return _opcVariable; }
			set { _opcVariable = value; }
		}

	/// <summary>
	/// The Local properties all read through the current metadata object, so they throw if
	/// TagMetaData has been set to null.
	/// </summary>
	public string LocalName 
	{
		get {
			return _tagMetaData.Name;
		}
	}
	public string LocalDescription 
	{
		get {
			return _tagMetaData.Description;
		}
	}
	public string LocalType 
	{
		get {
			return _tagMetaData.Type;
		}
	}
	/// <summary>
	/// Metadata of the variable that is local on nexus
	/// </summary>
	private TagMetaData _tagMetaData;
	/// <summary>
	/// Unique identifier for the remote variable
	/// </summary>
	private string _opcVariable;
	}
}
