/*
 * Exposes an editable copy of a TemplateSender as bindable properties: the constructor clones the
 * given sender, and every setter writes into that clone's sender info or font info. Each change
 * that is stored is reported through NotifyPropertyChanged, which raises PropertyChanged and then
 * passes the same property name to the caller's callback. Text setters create missing sub-objects
 * (address, name, family list, phone and email lists) only for a non-blank value, so clearing a
 * field that was never filled leaves the data untouched. Result hands back the edited clone.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace EPPlus.Dialog
{
	public class SenderInfo : INotifyPropertyChanged
	{
		public delegate void UpdateTemplateSenderCallBack(string propertyName);
		/// <summary>
		/// Called by NotifyPropertyChanged after the PropertyChanged event, with the same property
		/// name; it is stored last in the constructor and may be null.
		/// </summary>
		private UpdateTemplateSenderCallBack _updateTemplateSender;

		/// <summary>
		/// Holds the sender passed to the constructor; Result returns the edited clone, not this
		/// object.
		/// </summary>
		private TemplateSender _orgBase;
		private TemplateSender _newSender;

		/// <summary>
		/// After construction these point into the clone: _senderInfo is its sender info and
		/// _templateSender is the clone itself, the same object as _newSender.
		/// </summary>
		protected TemplateSenderInfo _senderInfo;
		protected TemplateSender _templateSender;
		/// <summary>
		/// The clone's sender-level font info, which FontSize reads and writes and which FontName
		/// and FontColor update as well.
		/// </summary>
		private TemplateFontInfo _fontInfo;

		/// <summary>
		/// Kept only in this object and not written to the sender, so Result does not carry it.
		/// </summary>
		private bool _isHorizontal;

		/// <summary>
		/// Both scale fields start at 0 until a caller sets them.
		/// </summary>
		private double _scaleX;
		private double _scaleY;


		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(string propertyName)
		{
			// Raises the event first and the callback second, each time a setter calls this,
			// whether or not the value changed.
			if( PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

			if(_updateTemplateSender != null)
			{
				_updateTemplateSender(propertyName);
			}
		}


		public TemplateSender Result => _newSender;

		public SenderInfo(TemplateSender templateSender, UpdateTemplateSenderCallBack updateTemplateSender)
		{
			// ベースの保管
			this._orgBase = templateSender;

			// 編集用のクローンの編集
			_newSender = new TemplateSender(templateSender);
			if(_newSender == null)
			{
				_newSender = new TemplateSender();
			}
			_templateSender = _newSender;

			// テンプレートフォント情報
			if (_newSender.fontInfo == null)
			{
				_newSender.fontInfo = new TemplateFontInfo();
			}

			_fontInfo = _newSender.fontInfo;

			// ベースの保管
			this._orgBase = templateSender;

			// 編集用のクローンの編集
			_newSender = new TemplateSender(templateSender);
			// The clone made here replaces the earlier one, so _senderInfo and the final _fontInfo
			// below are taken from this object, which is also what Result returns.
			_templateSender = _newSender;

			// テンプレート送り主情報
			if( _newSender.senderInfo == null)
			{
				_newSender.senderInfo = new TemplateSenderInfo();
			}

			// 送り主情報の編集用クローン
			_senderInfo = _newSender.senderInfo;

			// テンプレートフォント情報
			if(_newSender.fontInfo == null)
			{
				_newSender.fontInfo = new TemplateFontInfo();
			}

			_fontInfo = _newSender.fontInfo;

			// Stored last, and the constructor raises no notifications, so the callback first runs
			// on the first property set.
			_updateTemplateSender = updateTemplateSender;
		}

		// <summary>
		// 横書きか
		// </summary>
		public bool IsHorizontal
		{
			get { return _isHorizontal; }
			set
			{
				_isHorizontal = value;
				NotifyPropertyChanged("IsHorizontal");
			}
		}

		// <summary>
		// フォント名称
		// </summary>
		public string FontName
		{
			get
			{
				// Reads the sender-info font name, not _fontInfo, and falls back to the editor
				// default when that is null, empty or whitespace.
				if (string.IsNullOrWhiteSpace(_senderInfo?.fontInfo?.fontName))
				{
					return FontUtil.DefaultFontFamilyNameForEditItem;
				}

				return _senderInfo.fontInfo.fontName;
			}
			set
			{
				// The name goes to the sender, to its font info and to the sender-info font; when
				// the sender info had no font, it is given the _fontInfo object itself, so later
				// font edits reach both.
				_templateSender.SetFont(value);

				_fontInfo.fontName = value;

				if (_senderInfo.fontInfo != null)
				{
					_senderInfo.fontInfo.fontName = _fontInfo.fontName;
				}
				else
				{
					_senderInfo.fontInfo = _fontInfo;
				}

				NotifyPropertyChanged("FontName");
			}
		}


		// <summary>
		// フォントサイズ
		// </summary>
		public double FontSize
		{
			// A stored size of 0 or less reads as 20 before scaling: size 12 at ScaleX 1.5 reads
			// as 18. Because ScaleX starts at 0, this returns 0 until ScaleX is set.
			get { return (_fontInfo.size > 0f ? _fontInfo.size : 20f) * ScaleX; }
			set
			{
				// ScaleX is divided out again, so a size read and written back is kept: 18 read at
				// ScaleX 1.5 is stored as 12. The quotient is rounded to 3 places, which takes away
				// the floating-point error of the round trip, and then truncated to an int, so 18.7
				// at ScaleX 1 is kept as 18. While ScaleX is 0 the value is stored unscaled.
				_fontInfo.size = (int)Math.Round(ScaleX != 0 ? value / ScaleX : value, 3);

				NotifyPropertyChanged("FontSize");
			}
		}

		// <summary>
		// フォントカラー
		// </summary>
		public System.Windows.Media.Color FontColor
		{
			// Reads black when the sender info has no font info; otherwise its stored colour.
			get { return (_senderInfo?.fontInfo == null ? System.Windows.Media.Colors.Black : _senderInfo.fontInfo.Color); }
			set
			{
				// Same write pattern as FontName: sender, sender font info, then the sender-info
				// font, which is shared with _fontInfo if it was missing.
				_templateSender.SetFontColor(value);

				_fontInfo.Color = value;

				if (_senderInfo.fontInfo != null)
				{
					_senderInfo.fontInfo.Color = _fontInfo.Color;
				}
				else
				{
					_senderInfo.fontInfo = _fontInfo;
				}
				NotifyPropertyChanged("FontColor");
			}
		}


		// <summary>
		// 郵便番号
		// </summary>
		public string Postcode
		{
			get { return _senderInfo.addressInfo == null ? null : _senderInfo.addressInfo.post; }
			set
			{
				// A null or whitespace value never creates the address object, so with no address
				// the setter does nothing.
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.addressInfo == null)
					{
						_senderInfo.addressInfo = new TemplateAddressInfo();
					}
				}

				if (null != _senderInfo.addressInfo)
				{
					// A blank value is dropped when the stored postcode is already null or empty;
					// when one is stored, the blank value replaces it as given, untrimmed.
					if (string.IsNullOrWhiteSpace(value))
					{
						if (string.IsNullOrEmpty(_senderInfo.addressInfo?.post))
						{
							return;
						}
					}

					// Notifies only when the stored string actually changes. The address and name
					// setters below follow this same pattern.
					if (_senderInfo.addressInfo.post != value)
					{
						_senderInfo.addressInfo.post = value;
						NotifyPropertyChanged("Postcode");
					}
				}
			}
		}


		// <summary>
		// 住所１行目
		// </summary>
		public string Address1
		{
			get { return _senderInfo.addressInfo == null ? null : _senderInfo.addressInfo.address1; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.addressInfo == null)
					{
						_senderInfo.addressInfo = new TemplateAddressInfo();
					}
				}

				if (null != _senderInfo.addressInfo)
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						if (string.IsNullOrEmpty(_senderInfo.addressInfo?.address1))
						{
							return;
						}
					}

					if (_senderInfo.addressInfo?.address1 != value)
					{
						_senderInfo.addressInfo.address1 = value;
						NotifyPropertyChanged("Address1");
					}
				}
			}
		}


		// <summary>
		// 住所２行目
		// </summary>
		public string Address2
		{
			get { return _senderInfo.addressInfo == null ? null : _senderInfo.addressInfo.address2; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.addressInfo == null)
					{
						_senderInfo.addressInfo = new TemplateAddressInfo();
					}
				}

				if (null != _senderInfo.addressInfo)
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						if (string.IsNullOrEmpty(_senderInfo.addressInfo?.address2))
						{
							return;
						}
					}

					if (_senderInfo.addressInfo?.address2 != value)
					{
						_senderInfo.addressInfo.address2 = value;
						NotifyPropertyChanged("Address2");
					}
				}
			}
		}


		// <summary>
		// 姓
		// </summary>
		public string FamilyName
		{
			get { return _senderInfo.nameInfo == null ? null : _senderInfo.nameInfo.familyName; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.nameInfo == null)
					{
						_senderInfo.nameInfo = new TemplateNameInfo();
					}
				}

				if (null != _senderInfo.nameInfo)
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						if (string.IsNullOrEmpty(_senderInfo.nameInfo?.familyName))
						{
							return;
						}
					}

					if (_senderInfo.nameInfo?.familyName != value)
					{
						_senderInfo.nameInfo.familyName = value;
						NotifyPropertyChanged("FamilyName");
					}
				}
			}
		}


		// <summary>
		// 名前
		// </summary>
		public string FirstName
		{
			get { return _senderInfo.nameInfo == null ? null : _senderInfo.nameInfo.firstName; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.nameInfo == null)
					{
						_senderInfo.nameInfo = new TemplateNameInfo();
					}
				}

				if (null != _senderInfo.nameInfo)
				{
					if (string.IsNullOrWhiteSpace(value))
					{
						if (string.IsNullOrEmpty(_senderInfo.nameInfo?.firstName))
						{
							return;
						}
					}

					if (_senderInfo.nameInfo?.firstName != value)
					{
						_senderInfo.nameInfo.firstName = value;
						NotifyPropertyChanged("FirstName");
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the family list is missing or shorter than index + 1, so
		/// JointFirstName5 reads null for a list of four.
		/// </summary>
		private string GetJointFirstName(int index)
		{
			if (_senderInfo.familyInfo == null)
			{
				return null;
			}

			if (_senderInfo.familyInfo.Count <= index)
			{
				return null;
			}

			return _senderInfo.familyInfo[index].name;
		}

		/// <summary>
		/// Pads the list with empty TemplateFamilyInfo entries up to the index before writing: a
		/// list of 1 with index 3 gets 4 - 1 = 3 new entries, Count 4. A blank name with no list
		/// skips all three steps, so nothing is created.
		/// </summary>
		private void SetJointFirstName(int index, string name)
		{
			if (!string.IsNullOrWhiteSpace(name))
			{
				if (_senderInfo.familyInfo == null)
				{
					_senderInfo.familyInfo = new List<TemplateFamilyInfo>();
				}
			}

			if (_senderInfo.familyInfo != null)
			{
				if (_senderInfo.familyInfo.Count < index + 1)
				{
					var addNum = (index + 1) - _senderInfo.familyInfo.Count;
					for (int i = 0; i < addNum; i++)
					{
						_senderInfo.familyInfo.Add(new TemplateFamilyInfo());
					}
				}
			}

			if (_senderInfo.familyInfo != null)
			{
				_senderInfo.familyInfo[index].name = name;
			}
		}

		/// <summary>
		/// Same lookup as GetJointFirstName, reading the family name of the entry.
		/// </summary>
		private string GetJointFamilyName(int index)
		{
			if (_senderInfo.familyInfo == null)
			{
				return null;
			}

			if (_senderInfo.familyInfo.Count <= index)
			{
				return null;
			}

			return _senderInfo.familyInfo[index].familyName;
		}

		/// <summary>
		/// Same padding as SetJointFirstName; writing the family name at index 2 also creates empty
		/// entries 0 and 1 if they are missing.
		/// </summary>
		private void SetJointFamilyName(int index, string familyName)
		{
			if (!string.IsNullOrWhiteSpace(familyName))
			{
				if (_senderInfo.familyInfo == null)
				{
					_senderInfo.familyInfo = new List<TemplateFamilyInfo>();
				}
			}

			if (_senderInfo.familyInfo != null)
			{
				if (_senderInfo.familyInfo.Count < index + 1)
				{
					var addNum = (index + 1) - _senderInfo.familyInfo.Count;
					for (int i = 0; i < addNum; i++)
					{
						_senderInfo.familyInfo.Add(new TemplateFamilyInfo());
					}
				}
			}

			if (_senderInfo.familyInfo != null)
			{
				_senderInfo.familyInfo[index].familyName = familyName;
			}
		}




		/// <summary>
		/// The five first-name and five family-name properties map to list indexes 0 to 4. Each
		/// setter ignores a blank value when nothing is stored and writes and notifies only on a
		/// change.
		/// </summary>
		public string JointFirstName1
		{
			get { return GetJointFirstName(0); }
			set
			{
				var firstName = GetJointFirstName(0);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(firstName))
				{
					return;
				}

				if (firstName != value)
				{
					SetJointFirstName(0, value);
					NotifyPropertyChanged("JointFirstName1");
				}

			}
		}


		public string JointFirstName2
		{
			get { return GetJointFirstName(1); }
			set
			{
				var firstName = GetJointFirstName(1);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(firstName))
				{
					return;
				}

				if (firstName != value)
				{
					SetJointFirstName(1, value);
					NotifyPropertyChanged("JointFirstName2");
				}

			}
		}


		public string JointFirstName3
		{
			get { return GetJointFirstName(2); }
			set
			{
				var firstName = GetJointFirstName(2);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(firstName))
				{
					return;
				}

				if (firstName != value)
				{
					SetJointFirstName(2, value);
					NotifyPropertyChanged("JointFirstName3");
				}

			}
		}


		public string JointFirstName4
		{
			get { return GetJointFirstName(3); }
			set
			{
				var firstName = GetJointFirstName(3);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(firstName))
				{
					return;
				}

				if (firstName != value)
				{
					SetJointFirstName(3, value);
					NotifyPropertyChanged("JointFirstName4");
				}

			}
		}


		public string JointFirstName5
		{
			get { return GetJointFirstName(4); }
			set
			{
				var firstName = GetJointFirstName(4);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(firstName))
				{
					return;
				}

				if (firstName != value)
				{
					SetJointFirstName(4, value);
					NotifyPropertyChanged("JointFirstName5");
				}

			}
		}



		public string JointFamilyName1
		{
			get { return GetJointFamilyName(0); }
			set
			{
				var familyName = GetJointFamilyName(0);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(familyName))
				{
					return;
				}

				if (familyName != value)
				{
					SetJointFamilyName(0, value);
					NotifyPropertyChanged("JointFamilyName1");
				}
			}
		}


		public string JointFamilyName2
		{
			get { return GetJointFamilyName(1); }
			set
			{
				var familyName = GetJointFamilyName(1);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(familyName))
				{
					return;
				}

				if (familyName != value)
				{
					SetJointFamilyName(1, value);
					NotifyPropertyChanged("JointFamilyName2");
				}
			}
		}


		public string JointFamilyName3
		{
			get { return GetJointFamilyName(2); }
			set
			{
				var familyName = GetJointFamilyName(2);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(familyName))
				{
					return;
				}

				if (familyName != value)
				{
					SetJointFamilyName(2, value);
					NotifyPropertyChanged("JointFamilyName3");
				}
			}
		}


		public string JointFamilyName4
		{
			get { return GetJointFamilyName(3); }
			set
			{
				var familyName = GetJointFamilyName(3);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(familyName))
				{
					return;
				}

				if (familyName != value)
				{
					SetJointFamilyName(3, value);
					NotifyPropertyChanged("JointFamilyName4");
				}
			}
		}


		public string JointFamilyName5
		{
			get { return GetJointFamilyName(4); }
			set
			{
				var familyName = GetJointFamilyName(4);
				if (string.IsNullOrWhiteSpace(value) && string.IsNullOrEmpty(familyName))
				{
					return;
				}

				if (familyName != value)
				{
					SetJointFamilyName(4, value);
					NotifyPropertyChanged("JointFamilyName5");
				}
			}
		}


		// <summary>
		// 電話番号
		// </summary>
		public string Phone
		{
			// Only the first entry of the phone list is shown and edited; any further entries are
			// left as they are.
			get { return _senderInfo.phone == null || _senderInfo.phone.Count <= 0 ? null : _senderInfo.phone[0]; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.phone == null)
					{
						_senderInfo.phone = new List<string>();
					}
				}
				// If the list exists but is empty, a null slot is added first so index 0 can be
				// written. Setting null then notifies nothing, yet the list keeps that null entry.
				if (null != _senderInfo.phone)
				{
					if (_senderInfo.phone.Count <= 0)
					{
						_senderInfo.phone.Add(null);
					}

					if (_senderInfo.phone[0] != value)
					{
						_senderInfo.phone[0] = value;
						NotifyPropertyChanged("Phone");
					}
				}
			}
		}


		// <summary>
		// メール
		// </summary>
		public string EMail
		{
			// Same first-entry handling as Phone, for the email list.
			get { return _senderInfo.email == null || _senderInfo.email.Count <= 0 ? null : _senderInfo.email[0]; }
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (_senderInfo.email == null)
					{
						_senderInfo.email = new List<string>();
					}
				}
				if (null != _senderInfo.email)
				{
					if (_senderInfo.email.Count <= 0)
					{
						_senderInfo.email.Add(null);
					}

					if (_senderInfo.email[0] != value)
					{
						_senderInfo.email[0] = value;
						NotifyPropertyChanged("EMail");
					}
				}
			}
		}

		/// <summary>
		/// Size of the edited clone, read on each access.
		/// </summary>
		public double SenderWidth => _newSender.Width;
		public double SenderHeight => _newSender.Height;
		/// <summary>
		/// Plain storage with no notification; FontSize reads ScaleX on each get and set, so set it
		/// before binding or before writing a size.
		/// </summary>
		public double ScaleX
		{
			get => _scaleX;
			set => _scaleX = value;
		}
		public double ScaleY
		{
			get => _scaleY;
			set => _scaleY = value;
		}

		public bool Show
		{
			// Writes straight to the clone and notifies every time, even when the value is
			// unchanged.
			get { return _templateSender.show; }
			set
			{
				_templateSender.show = value;
				NotifyPropertyChanged("Show");
			}
		}

	}
}
