/*
 * Checks a license by asking one or more remote servers to validate it, and can skip that round
 * trip while a cached validation for the current machine is still inside its period.
 * ValidateCached chooses between the cache and the servers. The network path runs through
 * Validate, which ValidateOnline calls directly and CreateRequest wraps in an AsyncRequest. A
 * successful reply may carry a copy of the license whose matching limit supplies a new cache
 * expiry, machine profile and signature. ReadXmlContent and WriteXmlContent store the settings as
 * attributes and Server child elements, and leave out values equal to their defaults.
 */
using System;
using System.Xml;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal class LicenseServerLimit : DelayedLimit, IServerLimit
	{
		UriCollection servers;
		int serverRetries;
		int allowedFailures;
		bool isPeriodic;
		string validatedMachine;
		/// <summary>
		/// Length of the cache period in hours, added to the current time by CacheMachineAt; 24 is
		/// also the value ReadXmlContent assumes when the attribute is absent and the value
		/// WriteXmlContent does not write.
		/// </summary>
		int cachePeriodLength = 24;
		/// <summary>
		/// DateTime.MinValue means nothing is cached; it is never later than the current time, so
		/// the cache check in ValidateCached fails.
		/// </summary>
		DateTime cachePeriodExpires = DateTime.MinValue;

		public LicenseServerLimit() 
		{
			servers = new UriCollection();
			// Edits to the server list are reported as "Servers" changes on this limit through
			// NotifyChange.
			servers.Changed += new CollectionChangedHandler(ChildChanged);
		}

		private void ChildChanged(object sender, CollectionChangedArgs e)
		{
			NotifyChange(sender, "Servers", e);
		}

		public UriCollection Servers
		{
			get { return servers; }
		}

		public int ServerRetries
		{
			get { return serverRetries; }
			set
			{
				EnsureWritable();
				if (serverRetries != value)
				{
					serverRetries = value;
					RaiseChanged("ServerRetries");
				}
			}
		}

		public int AllowedFailures
		{
			get { return allowedFailures; }
			set
			{
				EnsureWritable();
				if ( allowedFailures != value )
				{
					allowedFailures = value;
					RaiseChanged("AllowedFailures");
				}
			}
		}

		public bool IsPeriodic
		{
			get { return isPeriodic; }
			set
			{
				EnsureWritable();
				if (isPeriodic != value)
				{
					isPeriodic = value;
					RaiseChanged("IsPeriodic");
				}
			}
		}

		public int CachePeriodLength
		{
			get { return cachePeriodLength; }
			set
			{
				EnsureWritable();
				if (cachePeriodLength != value)
				{
					cachePeriodLength = value;
					RaiseChanged("CachePeriodLength");
				}
			}
		}

		public DateTime CachePeriodExpires
		{
			get { return cachePeriodExpires; }
			set
			{
				EnsureWritable();
				if (cachePeriodExpires != value)
				{
					cachePeriodExpires = value;
					RaiseChanged("CachePeriodExpires");
				}
			}
		}

		public string ValidatedMachine
		{
			get { return validatedMachine; }
			set
			{
				EnsureWritable();
				if ( validatedMachine != value)
				{
					validatedMachine = value;
					RaiseChanged("ValidatedMachine");
				}
			}
		}

		public override string Description
		{
			get { return Messages.Format("M_LicenseServerLimitDescription"); }
		}

		public override string Name
		{
			get { return "License Server"; }
		}

		protected internal override string XmlTypeName()
		{
			return "LicenseServer";
		}

		protected internal override void Refresh()
		{
			base.Refresh();
			servers.Refresh();
		}

		protected internal override ValidationResult ValidateCached(ValidationContext context)
		{
			bool tryServer = true;
			bool valid = false;
			// A non-periodic limit always goes to the servers and records failures in the context.
			if ( isPeriodic )
			{
				// The cache counts only when a profile was recorded, the expiry is still in the
				// future and the recorded profile compares equal to the current machine profile;
				// success is then noted in context.Items under a key made from LimitId plus
				// "PeriodValid".
				if ( validatedMachine != null && cachePeriodExpires > context.CurrentDateAndTime && MachineValidator.CompareProfiles(validatedMachine, MachineValidator.Profile, false ) == 0 )
				{
					tryServer = false;
					valid = true;
					context.Items[LimitId + "PeriodValid"] = true;
				}
				if (tryServer)
				{
					// tryServer is true here only when the cache check failed, so valid is false
					// and !valid asks Validate to record server failures.
					ValidationResult serverValid = ValidateOnline(context, !valid);
					// Retry is passed up unchanged so the caller can repeat the request.
					if (serverValid == ValidationResult.Retry) return serverValid;

					valid |= serverValid == ValidationResult.Valid;
				}
				if ( !valid )
					return ValidationResult.Invalid;
				else
					return ValidationResult.Valid;
			}
			else
                return ValidateOnline(context, true);
		}

		public override ValidationResult Granted(ValidationContext context)
		{
			return base.Granted(context);
		}

		public ValidationResult ValidateOnline(ValidationContext context, bool addNoServerSuccess)
		{
			return Validate(context, addNoServerSuccess, null );
		}

		private ValidationResult Validate(ValidationContext context, bool addNoServerSuccess, object[] retryData )
		{
			// Collects a sub-record for each failed server; it reaches the context only if
			// addNoServerSuccess is true and no server succeeded.
			ValidationRecord record = new ValidationRecord("E_CannotValidateAtServer", this, null, ErrorSeverity.Normal);
			
            if ( servers.Count == 0)
			{
				record.SubRecords.Add("E_NoServersDefined", this, null, ErrorSeverity.Low );
				return ValidationResult.Invalid;
			}

			try
			{
				// Servers are tried in list order, and the first successful reply ends the loop.
				foreach (string server in servers)
				{
					ServerResult res = context.GetServerLicenseFile("VALIDATE", server, this, null, null, false );
					if (res.Success)
					{
						if (res.Retry)
							return ValidationResult.Retry;
						else if (res.CopyLicense == null)
							return ValidationResult.Valid;

						// The copy's limit with the same LimitId supplies the cache state; if the
						// copy has no such LicenseServerLimit, the copied license is validated
						// instead through context.FinalValidate.
						LicenseServerLimit limit = res.CopyLicense.Limits.GetById(LimitId) as LicenseServerLimit;
						if (limit != null)
						{
							// The three values are written together under the shared license lock,
							// directly to the fields, so EnsureWritable is not called and no
							// change events are raised.
							lock (LicenseLocks.SyncRoot)
							{
								this.cachePeriodExpires = limit.cachePeriodExpires;
								this.validatedMachine = limit.validatedMachine;
								License.Signature = res.CopyLicense.Signature;
							}
							return ValidationResult.Valid;
						}
						else
							return context.FinalValidate(res.CopyLicense.LicenseFile, res.CopyLicense.LicenseId);
					}
					else
					{
						if (addNoServerSuccess)
						{
							SecureLicenseException e = res.Exception as SecureLicenseException;
							// The raw exception is attached in developer mode or when it is not a
							// SecureLicenseException; otherwise only its error id is recorded.
							if (e == null || context.RequestInfo.DeveloperMode == true)
								record.SubRecords.Add("E_UnexpectedErrorFromServer", this, res.Exception, ErrorSeverity.High, server);
							else
								record.SubRecords.Add(e.ErrorId, this, null, ErrorSeverity.High, server);
						}
					}
				}
				if ( addNoServerSuccess )
					context.AddCustomRecord(record);
			}
			catch (System.Threading.ThreadAbortException e)
			{
				record.SubRecords.Add("E_AbortedByUser", this, e, ErrorSeverity.Low );
			}
			return ValidationResult.Invalid;
		}

		public AsyncRequest CreateRequest(ValidationContext context, bool addNoServerSuccess, EventHandler userCallback)
		{
			return new AsyncRequest(new RequestCallback(Validate), context, addNoServerSuccess, null, userCallback);
		}

		protected override bool ReadXmlContent(XmlReader reader)
		{
			if (!base.ReadXmlContent(reader)) return false;

			// Cleared first so that reading into an existing instance does not add to earlier
			// servers.
			servers.Clear();

			string temp = reader.GetAttribute("allowedFailures");
			if (temp != null)
				allowedFailures = ValueFormatter.ToInt(temp);
			else
				allowedFailures = 0;

			temp = reader.GetAttribute("serverRetries");
			if ( temp != null )
				serverRetries = ValueFormatter.ToInt(temp);
			else
				serverRetries = 0;

			// Only the exact text "true" turns on periodic mode; the cache attributes are read
			// only then, and otherwise keep their current values.
			isPeriodic = reader.GetAttribute("isPeriodic") == "true";

			if ( isPeriodic )
			{
				temp = reader.GetAttribute("cachePeriodLength");
				if (temp != null)
					cachePeriodLength = ValueFormatter.ToInt(temp);
				else
					cachePeriodLength = 24;

				temp = reader.GetAttribute("cachePeriodExpires");
				if (temp != null)
					cachePeriodExpires = ValueFormatter.ToDateTime(temp);
				else
					cachePeriodExpires = DateTime.MinValue;

				validatedMachine = reader.GetAttribute("validatedMachine");
			}

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			// Reads Server and nested Limit children until the first end tag, which is consumed.
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case ("Server"):
							{
								temp = reader.GetAttribute("address");
								// A Server element with no address fails the whole read.
								if (temp == null)
									return false;
								servers.Add(ValueFormatter.DecodeValue(temp));
								reader.Read();
								break;
							}
						case ("Limit"):
							{
								if (ReadChildLimit(reader))
									break;
								else
									return false;
							}
						default:
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Read();
					break;
				}
			}
			return true;
		}

		protected override bool WriteXmlContent(XmlWriter writer, XmlOptions options)
		{
			base.WriteXmlContent(writer, options);

			// Each attribute is written only when it differs from the default ReadXmlContent
			// assumes; serverRetries is written only when positive, so a negative value reads back
			// as 0.
			if (allowedFailures != 0)
				writer.WriteAttributeString("allowedFailures", allowedFailures.ToString());

			if (isPeriodic)
			{
				writer.WriteAttributeString("isPeriodic", "true");
				if ( cachePeriodLength != 24 )
					writer.WriteAttributeString("cachePeriodLength", cachePeriodLength.ToString());
				if (validatedMachine != null)
					writer.WriteAttributeString("validatedMachine", validatedMachine);
				if ( cachePeriodExpires != DateTime.MinValue)
					writer.WriteAttributeString("cachePeriodExpires", ValueFormatter.FromDateTime(cachePeriodExpires));
			}

			if (serverRetries > 0 )
				writer.WriteAttributeString("serverRetries", serverRetries.ToString());

			foreach (String val in servers)
			{
				writer.WriteStartElement("Server");
				// EncodeValue here is reversed by DecodeValue in ReadXmlContent.
				writer.WriteAttributeString("address", ValueFormatter.EncodeValue(val));
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Returns false and changes nothing when the limit is not periodic or profile is null;
		/// otherwise it goes through the properties so change events fire. Example: with
		/// cachePeriodLength 24 and a clock at 10:00, the cache expires at 10:00 the next day.
		/// </summary>
		public bool CacheMachineAt(String profile, ValidationClock context)
		{
			EnsureWritable();

			if (!isPeriodic || profile == null)
				return false;

			// With no clock, UTC now is used.
			DateTime now = context == null ? DateTime.UtcNow : context.CurrentDateAndTime;

			CachePeriodExpires = now.AddHours(cachePeriodLength);
			ValidatedMachine = profile;

			return true;
		}

		public bool CacheMachine(String profile)
		{
			return CacheMachineAt(profile, null);
		}
	}
}
