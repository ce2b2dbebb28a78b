/*
 * Holds the list of MatcherTag entries along with server identity settings, and keeps that list in
 * step with the tags that an OPCModel enumerates. Initialize rebuilds the list from scratch.
 * OnDeserialization instead reconciles the stored entries against a fresh OPCModel: it drops stale
 * entries and adds new ones, and each surviving entry keeps its stored scale. Both paths leave the
 * categories dictionary non-null. Serialization writes five named keys, which the protected
 * constructor reads back by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace Nexus
{
  [Serializable()]
  public class SelectVariablesModel : ISerializable, IDeserializationCallback
  {
    public SelectVariablesModel() {
			
		}
    
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)] 
    protected SelectVariablesModel(SerializationInfo info, StreamingContext context)
    {
      if (info == null) {
        throw new ArgumentNullException("info"); } 
      // Walking the entries instead of calling GetValue for each key means a missing key leaves
      // its field at its default instead of throwing, and unknown keys are ignored.
      SerializationInfoEnumerator enm = info.GetEnumerator();
			while (enm.MoveNext()) {
        switch (enm.Name) {
				  case "tags": {
					  _matcherTags = (ArrayList)enm.Value;
					  break;
				  } 
				  case "serverID": {
          _serverId = (string)enm.Value;
          break;
		    	}
				  case "serverDescription": {
					  _serverDescription = (string)enm.Value;
					  break;
				  }
				  case "opcServerComputerName": {
					  _opcServerComputerName = (string)enm.Value;
					  break;
				  }
				  case "opcvariablescategories": {
					  _opcvariablescategories = (Dictionary<string, bool>)enm.Value;
					  break;
				  }
			  }
      }
    }
    
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {	
      if (info == null) {
	      throw new ArgumentNullException("info"); }	
		  info.AddValue("tags", _matcherTags, typeof(ArrayList));
		  info.AddValue("serverID", _serverId);
		  info.AddValue("serverDescription", _serverDescription);
		  info.AddValue("opcServerComputerName", _opcServerComputerName);
		  info.AddValue("opcvariablescategories", _opcvariablescategories, typeof(Dictionary<string, bool>));

		}

    public void OnDeserialization(object sender) 
    {
      // This runs after the object graph is deserialized, so the list read from the stored data is
      // compared against the tags that a new OPCModel yields now.
      OPCModel opcTags = new OPCModel();
      bool found;
		  // find tags that are defined but no longer exist
		  ArrayList deletedlist = new ArrayList();
      if (_matcherTags == null) {
        _matcherTags = new ArrayList();
      }
      // Entries are matched by name. A matched entry takes the current metadata object, but the
      // stored scale is copied onto that object first. For example, a stored "T1" with scale 10
      // ends up pointing at the current "T1" metadata with Scale set to 10.
      foreach (MatcherTag matcherTag in _matcherTags) {
        found = false;
			  foreach (TagMetaData tagMetaData in opcTags) {
          if (tagMetaData.Name == matcherTag.LocalName) {
				    found = true;
				    tagMetaData.Scale = matcherTag.TagMetaData.Scale;
            matcherTag.TagMetaData = tagMetaData;
					  break;
          }
        }
        // Unmatched entries are only collected here; removing them from _matcherTags inside this
        // foreach would make the enumerator throw.
        if (!found) {
					// remove matcherTag value
					deletedlist.Add(matcherTag);
        }
      }
		  // delete marked automatic
		  foreach (MatcherTag M in deletedlist) {
			  _matcherTags.Remove(M);
      }
		  // find tags that exist that are not defined.
      foreach (TagMetaData tagMetaData in opcTags) {
        found = false;
        foreach (MatcherTag matcherTag in _matcherTags) {
          if (matcherTag.LocalName == tagMetaData.Name) {
				    found = true;
            break;
          }
        }
		    // A current tag with no entry of the same name gets a new MatcherTag. For example,
		    // stored A and B against current B and C leaves B (with its stored scale) and a new C.
		    if (!found) {
				// add matcherTag value
				    _matcherTags.Add(new MatcherTag(tagMetaData));
        }
      }
		// check for and initialize _opcvariablecategories - HOTFIX for changed data model for older data files...
			if (_opcvariablescategories == null)
				_opcvariablescategories = new Dictionary<string, bool>();
    }
		/// <summary>
		/// Build the Variables Model using information from OPCModel
		/// </summary>
    public void Initialize()
    {
      if (_matcherTags == null) {
        _matcherTags = new ArrayList();
      } else {
        // Clearing reuses the same ArrayList, so any caller already holding it through Elements or
        // MatcherTags sees the rebuilt contents.
        _matcherTags.Clear();
      }

      OPCModel opcTags = new OPCModel();
      foreach (TagMetaData tagMetaData in opcTags) {
        MatcherTag matcherTag = new MatcherTag(tagMetaData);
        _matcherTags.Add(matcherTag);
      }

		// check for and initialize _opcvariablecategories - HOTFIX for changed data model for older data files...
			if (_opcvariablescategories == null)
				_opcvariablescategories = new Dictionary<string, bool>();
    }

		/// <summary>
		/// Elements and MatcherTags return the same list instance, but only Elements can replace
		/// it.
		/// </summary>
		public ArrayList Elements {
			get { return _matcherTags; }
			set { _matcherTags = value; }
		}
    public string ServerId {
      get { return _serverId; }
      set { _serverId = value; }
    }
    public string ServerDescription {
	    get { return _serverDescription; }
	    set { _serverDescription = value; }
    }
    public ArrayList MatcherTags {
      get { return _matcherTags; }
    }
		
		public string OPCServerComputerName {
			get { return _opcServerComputerName; }
			set { _opcServerComputerName = value; }
        }
		
		public Dictionary<string, bool> OpcVariablesCategories {
			get { return _opcvariablescategories; }
		    set { _opcvariablescategories = value; }
        }

      // Fields
    private ArrayList _matcherTags;
    private string _serverId;
		private string _serverDescription;
		private Dictionary<string, bool> _opcvariablescategories;
	  /// <summary>
	  /// This is the only field with an initializer, so new instances start with an empty computer
	  /// name rather than null.
	  /// </summary>
	  private string _opcServerComputerName = string.Empty;
    }
}
