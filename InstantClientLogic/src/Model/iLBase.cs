/*
 * Base for model objects that carry a document id and revision, a non-serialized link to the
 * owning event, a change flag and property-change notification. _hasChanged is only read and
 * cleared here.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace InstantClientLogic.Model
{
	public  class iLBase : INotifyPropertyChanged
	{
		protected bool _hasChanged;

		public iLBase()
		{}

		public virtual string _id { get; set; }

		public string _rev { get; set; }

		[JsonIgnore]
		public iLEvent _parent { get; set; }

		public virtual void CreateId(string prefix)
		{
			// Base64 of the 16 GUID bytes is 24 characters ending in "=="; stripping '/', '+', '='
			// and 'Q' and lowercasing leaves at most 22 characters after the prefix.
			_id = prefix + Regex.Replace(
				Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
				"[/+=Q]", "").ToLower();
		}

		public virtual bool HasChanged()
		{
			return _hasChanged;
		}

		public void Saved()
		{
			_hasChanged = false;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
