using System;
using System.Collections;
using System.Diagnostics;

namespace MessageCore
{
	/// <summary>
	/// This type of collection handles FrameBase objects given a index e.g. _frames[1] of type FrameBase.
	/// </summary>
	public sealed class FrameSet : ICollection
	{		
		/// <summary>		
		///Implements the Item property for the class.
		/// </summary>		
		public FrameBase this[int index] 
		{			
			// Only the upper bound is asserted, and only in debug builds. ArrayList still throws
			// for any out-of-range index.
			get 
			{				
				Debug.Assert(index < _arrayList.Count);				
				return (FrameBase)_arrayList[index];			
			}			
			
			set 
			{ 
				Debug.Assert(index < _arrayList.Count);    				
				_arrayList[index]  = value;  
			} 
		}        
        
		public int Count 
		{
			get
			{
				return _arrayList.Count;
			}
		}
		
		/// <summary>		
		///Implements the IsSynchronized method.		
		/// </summary>		
		public bool IsSynchronized 
		{
			// Not synchronized, so callers sharing a set across threads must lock SyncRoot.
			get
			{
				return _arrayList.IsSynchronized;
			}
		}
		/// <summary>		
		///Implement SyncRoot 
		/// </summary>		
		public object SyncRoot 
		{
			get
			{
				return _arrayList.SyncRoot;
			}		
		}
		
		/// <summary>		
		///Implements the Add method.		
		/// </summary>		
		public void Add(FrameBase frame)  
		{
			_arrayList.Add(frame);		
		}
		
		/// <summary>		
		///Implements the Insert method. 		
		/// </summary>		
		public void Insert(int index, FrameBase frame)  
		{			
			_arrayList.Insert(index, frame);		
		}
		
		/// <summary>		
		///Implements the remove method.      
		/// </summary>		
		public void Remove(FrameBase frame)  
		{			
			// Remove and Contains use Equals, which FrameBase does not override. They match by
			// reference unless a subclass overrides it.
			_arrayList.Remove(frame);		
		}		       
		
		/// <summary>		
		///Implements the contains method.       
		/// </summary>		
		public bool Contains(FrameBase frame) 
		{
			return _arrayList.Contains(frame);
		}
		
		/// <summary>		
		///Implements the CopyTo method..		
		/// </summary>		
		public void CopyTo(Array array, int index) 
		{			
			_arrayList.CopyTo(array, index);		
		}
        
		/// <summary>
		///Implements the GetEnumerator method.
		/// </summary>              
		public IEnumerator GetEnumerator() 
		{			
			// Changing the set while enumerating invalidates the enumerator.
			return _arrayList.GetEnumerator();		
		}
        
		/// <summary>		
		///Implements the clear method.      
		/// </summary>		
		public void Clear() 
		{		       
			_arrayList.Clear();		
		}
        
		private ArrayList _arrayList = new ArrayList();   		
	}
}
