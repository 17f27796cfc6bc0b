/*
 * Reads an identity document chip through a card APDU channel and turns its data files into a
 * typed document model. InitializeAsync opens a BAC or PACE session, and ScanAsync then reads
 * EF.COM, EF.SOD and DG1, builds the model from the MRZ, and fills optional data groups according
 * to which interfaces that model implements. Each read file is dumped through FileSystem, reported
 * through ReadingStatus and, for listed groups, verified against the loaded signatures.
 * ApduContext is replaced by every session step, so later reads go through the newest session.
 * Cookies is handed to every session step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Asn1;
using Asn1.Abstraction;
using Asn1.BSI;
using BSI.Abstraction;
using UaidReader.Abstraction;
using UaidReader.Apdu;
using UaidReader.Common;
using UaidReader.ElementaryFiles;
using UaidReader.Extensions;
using UaidReader.Model;

namespace UaidReader.Implementation
{
	/// <summary>
	/// Holds one card session. ApduContext and Cookies change as authentication steps run, so one
	/// instance serves one card.
	/// </summary>
	public class MrtdContext : Disposable, IMrtdContext
	{
		public event EventHandler<MrtdDocumentEventArgs> DocumentInstallation;

		public event EventHandler<MrtdReaderStatusEventArgs> ReadingStatus;

		public event EventHandler<EventArgs> CardAuthenticationComplite;

		 /// <summary>
		 /// Dictionary shared with the BAC, PACE, chip and terminal authentication steps. The only
		 /// write in this class is the document number under COOKIES_INDEX_DOCNUMBER.
		 /// </summary>
		 readonly Dictionary<int, byte[]> Cookies = new Dictionary<int, byte[]>();

		public const int COOKIES_INDEX_DOCNUMBER = 0x0;
		public const int COOKIES_INDEX_PACE_PK_PICC = 0x1;
		public const int COOKIES_INDEX_CA_PK_PCD = 0x2;

		/// <summary>
		/// Not readonly because each session factory returns a new context that wraps or replaces
		/// this one, and the field is overwritten with it.
		/// </summary>
		IApduContext ApduContext;

		readonly IParcerContext Asn1Parcer;

		IVerificationContext VerificationContext;

		readonly IStorage BSIStorage;

		/// <summary>
		/// Filled once by the static constructor. ReadEFAsync verifies a file only if its number is
		/// in this list.
		/// </summary>
		static readonly List<int> VerifiedDataGroups;

		/// <summary>
		/// bsi may be null. Then TerminalAuthenticationAsync returns false and FingerprintsAsync
		/// does nothing, so DG3 is never read.
		/// </summary>
		public MrtdContext(IApduContext apduContext, IParcerContext parcer, IVerificationContext verificationContext, IStorage bsi)
		{
			LogHelper.Log("[MrtdContext]Constructor.");

			ApduContext = apduContext ?? throw new ArgumentNullException(nameof(apduContext));

			Asn1Parcer = parcer ?? throw new ArgumentNullException(nameof(parcer));

			VerificationContext = verificationContext ?? throw new ArgumentNullException(nameof(verificationContext));

			BSIStorage = bsi;
		}

		/// <summary>
		/// Must run before ScanAsync for the reads to go through an authenticated session. Only
		/// AccessType.BacMrz selects BAC, and every other access type, PIN and PUK ones included,
		/// goes to PACE.
		/// </summary>
		public async Task InitializeAsync(KeyMaterial key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			switch (key.Access)
			{
				case AccessType.BacMrz:
					// The awaited session becomes the new ApduContext. If the factory throws, the
					// old context is kept and the completion event is not raised.
					ApduContext = await BacFactory.CreateSession(ApduContext, key, Cookies);
					break;

				default:
					ApduContext = await PaceFactory.CreateSession(ApduContext, key, Cookies);
					break;
			}

			CardAuthenticationComplite?.Invoke(this, new EventArgs());
		}

		private void DoReadingStatus(EF_ReaderStatus status, int dg, string descr = "")
		{
			ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(status, dg, descr));
		}

		/// <summary>
		/// Reports Reading, then Read followed by the verification events, or ReadError. Exceptions
		/// from the read or from event handlers are turned into a ReadError event and an empty
		/// EFResponse, so callers only need to check IsOk.
		/// </summary>
		private async Task<EFResponse> ReadEFAsync(int sfi)
		{
			DoReadingStatus(EF_ReaderStatus.Reading, sfi);

			try
			{
				EFResponse response = await ContextUtils.ReadEFAsync(ApduContext, sfi);

				if (response.IsOk)
				{
					DoReadingStatus(EF_ReaderStatus.Read, sfi);

					// Runs before the caller parses the data. Verification failures are reported
					// as events only and never stop the caller from using the data.
					await VerifyDataGroupAsync(sfi, response.Data);
				}
				else
				{
					LogHelper.Log($"[MrtdContext][ReadEFAsync]Ошибка чтения файла {sfi}: {response.Status.ToString("X4")}");

					DoReadingStatus(EF_ReaderStatus.ReadError, sfi, "Не удалось вычитать файл");
				}


				return response;
			}
			catch (Exception exc)
			{
				DoReadingStatus(EF_ReaderStatus.ReadError, sfi, exc.Message);

				return new EFResponse();
			}

		}

		/// <summary>
		/// Returns one buffer per record for multi-record files, or null on failure. Unlike
		/// ReadEFAsync, it does not verify anything, so callers verify each record themselves.
		/// </summary>
		private async Task<IEnumerable<byte[]>> GetEFGroupsAsync(int sfi)
		{
			ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.Reading, sfi, String.Empty));

			try
			{
				IEnumerable<byte[]> response = await ContextUtils.ReadEFGroupsAsync(ApduContext, sfi);

				if (response == null)
				{
					ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.ReadError, sfi, "Не удалось вычитать файл"));
				}
				else
				{
					ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.Read, sfi, String.Empty));
				}

				return response;
			}
			catch (Exception exc)
			{
				ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.ReadError, sfi, exc.Message));
			}

			return null;
		}

		/// <summary>
		/// The list also holds DG32 and DG33, but those are read through GetEFGroupsAsync and never
		/// reach this method. EF.COM, EF.SOD, DG14 and EF.CVCA are not in the list and are not
		/// verified.
		/// </summary>
		private async Task VerifyDataGroupAsync(int sfi, byte[] buffer)
		{
			// Only data groups in VerifiedDataGroups are checked against the security object. Any
			// other file passes through unchecked.
			if (VerifiedDataGroups.Contains(sfi))
			{
				ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.Verification, sfi, String.Empty));

				try
				{
					ISignatureInformation signature = await VerificationContext.VerifyDataGroupAsync(sfi, buffer);

					// Any state other than Error is reported as Verified.
					if (signature.State == ValidState.Error)
					{
						ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.VerifiedError, sfi, signature.Error));
					}
					else
					{
						ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.Verified, sfi, String.Empty));
					}
				}
				catch (Exception exc)
				{
					ReadingStatus?.Invoke(this, new MrtdReaderStatusEventArgs(EF_ReaderStatus.VerifiedError, sfi, exc.Message));
				}
			}
		}

		/// <summary>
		/// Chooses the model class from the MRZ document type and copies the MRZ fields into it.
		/// Later group readers may overwrite names, birth date and registry number with chip data.
		/// </summary>
		private IDocument DoDocumentInstallation(MrzModel mrz)
		{
			LogHelper.Log("[MrtdContext][DoDocumentInstallation]new Document()");

			IDocument document = null;

			switch (mrz.DocType)
			{
				case DocumentType.P:
					{
						document = new Passport();
						break;
					}

				case DocumentType.AC:
					{
						document = new ACDocument();
						break;
					}

				case DocumentType.ID:
					{
						document = new IDDocument();

						break;
					}

				case DocumentType.TP:
					{
						document = new TPDocument();

						break;
					}

				case DocumentType.TT:
					{
						document = new TTDocument();

						break;
					}
			}

			// For a document type not handled above, no event is raised and no cookie is written,
			// and ScanAsync stops with null.
			if (document == null) return null;

			document.MRZ = mrz.ToString();

			document.Number = mrz.Number.Value;

			// Stores the UTF-8 bytes of the number's string form for the later authentication
			// steps that receive Cookies.
			Cookies[COOKIES_INDEX_DOCNUMBER] = Encoding.UTF8.GetBytes(mrz.Number.ToString());

			document.Type = mrz.DocType;
			document.Government = mrz.Government;
			document.Nationality = mrz.Nationality;
			document.Expiry = mrz.ExpiryDate.Date;
			document.Sex = mrz.Sex;
			document.FirstNameEng = mrz.FirstName;
			document.LastNameEng = mrz.LastName;
			document.Birth = mrz.BirthDate.Date;

			if (mrz.DocType == DocumentType.P)
			{
				// For passports only, the registry number comes from the MRZ optional field. The
				// issue date is set to ten years before expiry, so an expiry of 2030-03-15 gives
				// 2020-03-15.
				document.RegistryNumber = new DocumentNumber(mrz.Optional).Value;

				document.DateOfIssue = document.Expiry.AddYears(-10);
			}

			// Seeds the native middle name from the MRZ. PersonalDetailsAsync replaces it with
			// DG11 data when DG11 parses.
			if (document is IPersonalDetails lpdoc)
			{
				lpdoc.MiddleNameNative = mrz.MiddleName;
			}

			LogHelper.Log("[MrtdContext][DocumentDefinition]DocumentInstallation?.Invoke");

			DocumentInstallation?.Invoke(this, new MrtdDocumentEventArgs(document.Type));

			return document;
		}

		/// <summary>
		/// Runs only for models implementing IFacialImage. Read, format or empty-image problems
		/// leave FacialImageBuffer unchanged.
		/// </summary>
		private async Task ScanFacialImageAsync(IDocument document)
		{
			IFacialImage facialImage = document as IFacialImage;

			if (facialImage != null)
			{
				LogHelper.Log("[MrtdContext][ScanFacialImageAsync]Read DG2");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup2))
				{
					if (response.IsOk)
					{
						await FileSystem.EF_dump("ed.dg2.dat", response.Data);

						DataGroup2 dg = Asn1Parcer.Parce<DataGroup2>(response.Data);

						if (dg == null)
						{
							LogHelper.Log("[MrtdContext][ScanFacialImageAsync]DG2 error format");
						}
						else
						{
							if (dg.Images?.Count > 0)
							{
								// Takes the first image only and drops its first 46 bytes. If
								// Image0 or its data is null, the buffer is set to null.
								facialImage.FacialImageBuffer = dg.Images.Image0?.Data?.Skip(46).ToArray();
							}
						}

					}
				}
			}
		}

		private async Task DisplayedPortraitAsync(IDocument document)
		{
			// DG5 goes to the authority signature for models implementing IAuthoritySignature.
			// Because of the else branch, such a model never gets PhotoBuffer even if it also
			// implements IDisplayedPortrait.
			if (document is IAuthoritySignature asd)
			{
				LogHelper.Log("[MrtdContext][AuthoritySignatureAsync]Read DG5");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup5))
				{
					if (response.IsOk)
					{
						await FileSystem.EF_dump("ed.dg5.dat", response.Data);

						var asDg = Asn1Parcer.Parce<DataGroup5>(response.Data);
						if (asDg == null)
						{
							LogHelper.Log("[MrtdContext][DisplayedPortraitAsync]DG5 error format");
						}
						else
						{
							if (asDg.Count > 0)
							{
								asd.AuthoritySignBuffer = asDg.Image0;
							}
						}
					}
				}
			}
			else if (document is IDisplayedPortrait ldp)
			{
				LogHelper.Log("[MrtdContext][DisplayedPortraitAsync]Read DG5");  //вид лица владельца

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup5))
				{
					if (response.IsOk)
					{
						await FileSystem.EF_dump("ed.dg5.dat", response.Data);

						var ldpDg = Asn1Parcer.Parce<DataGroup5>(response.Data);
						if (ldpDg == null)
						{
							LogHelper.Log("[MrtdContext][DisplayedPortraitAsync]DG5 error format");
						}
						else
						{
							if (ldpDg.Count > 0)
							{
								ldp.PhotoBuffer = ldpDg.Image0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as DG5: parse DG7 and keep its first image as the signature buffer when at
		/// least one is present.
		/// </summary>
		private async Task DisplayedSignatureAsync(IDocument document)
		{
			IDisplayedSignature ds = document as IDisplayedSignature;

			if (ds != null)
			{
				LogHelper.Log("[MrtdContext][ScanAsync]Read DG7");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup7))    //подпись
				{
					if (response.IsOk)
					{
						await FileSystem.EF_dump("ed.dg7.dat", response.Data);

						DataGroup7 dg = Asn1Parcer.Parce<DataGroup7>(response.Data);

						if (dg == null)
						{
							LogHelper.Log("[MrtdContext][DisplayedSignatureAsync]DG7 error format");
						}
						else
						{
							if (dg.Count > 0)
							{
								ds.SignBuffer = dg.Image0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Parse errors and exceptions are only logged. The model then keeps its MRZ-derived
		/// values.
		/// </summary>
		private async Task PersonalDetailsAsync(IDocument document)
		{
			IPersonalDetails pdoc = document as IPersonalDetails;

			if (pdoc != null)
			{
				LogHelper.Log("[MrtdContext][PersonalDetailsAsync]Read DG11");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup11)) //персональные данные
				{
					if (response.IsOk)
					{
						try
						{
							await FileSystem.EF_dump("ed.dg11.dat", response.Data);

							LogHelper.Log("[MrtdContext][PersonalDetailsAsync]Read DG11 -GetDataGroup-");
							DataGroup11 dg = Asn1Parcer.Parce<DataGroup11>(response.Data);

							if (dg == null)
							{
								LogHelper.Log("[MrtdContext][PersonalDetailsAsync]DG11 error format");
							}
							else
							{
								// These assignments overwrite the MRZ values set in
								// DoDocumentInstallation, including the English names, the birth
								// date and the registry number.
								pdoc.FirstNameNative = dg.FirstNameNative;
								pdoc.LastNameNative = dg.LastNameNative;
								//eng
								document.FirstNameEng = dg.FirstNameEng;
								document.LastNameEng = dg.LastNameEng;
								//middle
								pdoc.MiddleNameNative = dg.Others?.Str0;
								document.Birth = dg.BirthDay;
								pdoc.RegistryNumber = dg.RegistryNumber;
								// For AC documents the DG11 place-of-birth fields are stored as
								// place of work. Every other type stores them as place of birth.
								if (document.Type == DocumentType.AC)
								{
									pdoc.PlaceOfWork = dg.PalaceOfBirthNative;
									pdoc.PlaceOfWorkEng = dg.PalaceOfBirthEng;
								}
								else
								{
									pdoc.PalaceOfBirth = dg.PalaceOfBirthNative;
									pdoc.PalaceOfBirthEng = dg.PalaceOfBirthEng;
								}

								pdoc.Profession = dg.ProfessionNative;
								pdoc.ProfessionEng = dg.ProfessionEng;

								pdoc.Position = dg.PositionNative;
								pdoc.PositionEng = dg.PositionEng;

								LogHelper.Log("[MrtdContext][PersonalDetailsAsync]Read DG11 -end-");
							}

						}
						catch (Exception exc)
						{
							LogHelper.Log("Error while reading DG11 {0} \n\t\t Message: ( {1} )", exc, response.Data.ToHex());
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the issuing details from DG12. Its DateOfIssue later drives the expiry century
		/// correction in ScanAsync.
		/// </summary>
		private async Task DocumentDetailsAsync(IDocument document)
		{
			IDocumentDetails ddoc = document as IDocumentDetails;
			if (ddoc != null)
			{
				LogHelper.Log("[MrtdContext][DocumentDetailsAsync]Read DG12");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup12))
				{
					if (response.IsOk)
					{
						try
						{
							await FileSystem.EF_dump("ed.dg12.dat", response.Data);

							LogHelper.Log("[MrtdContext][DocumentDetailsAsync]Read DG12 -GetDataGroup-");
							DataGroup12 dg = Asn1Parcer.Parce<DataGroup12>(response.Data);

							if (dg == null)
							{
								LogHelper.Log("[MrtdContext][DocumentDetailsAsync]DG12 error format");
							}
							else
							{
								ddoc.Authority = dg.Authority;
								ddoc.AuthorityEng = dg.AuthorityEng;
								ddoc.PlaceOfIssue = dg.PlaceOfIssue;
								ddoc.PlaceOfIssueEng = dg.PlaceOfIssueEng;
								ddoc.DateOfIssue = dg.DateOfIssue;
								ddoc.BasisOfIssue = dg.BasisOfIssue;
							}
						}
						catch (Exception exc)
						{
							LogHelper.Log("Error while reading DG12 {0} \n\t\t Message: ( {1} )", exc, response.Data.ToHex());
						}
					}
				}
			}
		}

		/// <summary>
		/// If any record fails to parse, the method returns without assigning anything, so records
		/// that parsed earlier are dropped too.
		/// </summary>
		private async Task MarriagesAsync(IDocument document)
		{
			IMarriages marriages = document as IMarriages;

			if (marriages != null)
			{
				LogHelper.Log("[MrtdContext][MarriagesAsync]Read DG33");

				Marriages values = new Marriages();
				int i = 0;
				// A null result means the read failed and the model's Marriages stays untouched.
				IEnumerable<byte[]> records = await GetEFGroupsAsync(SFI.DataGroup33);
				if (records == null)
				{
					return;
				}

				foreach (var buffer in records)
				{
					await FileSystem.EF_dump($"ed.dg33.{i}.dat", buffer);

					DataGroup33 dg33 = Asn1Parcer.Parce<DataGroup33>(buffer);

					if (dg33 == null)
					{
						LogHelper.Log("[MrtdContext][MarriagesAsync]DG33 error format");
						return;
					}

					// Replacing "<<" before "<" keeps a single space for each separator: "A<<B<C"
					// becomes "A B C". In the other order, "<<" would become two spaces.
					string value = dg33.Notation.Text.Replace("<<", " ").Replace("<", " ");
					DateTime? date = dg33.Notation.DateOfChange;

					// Each record is verified on its own and the result is stored on the entry.
					// Exceptions from this call are not caught in this method and propagate out of
					// ScanAsync.
					ISignatureInformation signature = await VerificationContext.VerifyDataGroupAsync(SFI.DataGroup33, buffer);

					var marriage = new Marriage { Date = date, Value = value };

					marriage.Signature = signature;

					values.Add(marriage);

					i++;
				}

				// source is descending, convert to ascending
				Marriages ordered = new Marriages();
				// Reverses the collected order: records read as r0, r1, r2 are stored as r2, r1,
				// r0.
				foreach (var item in Enumerable.Reverse(values).ToList())
				{
					ordered.Add(item);
				}

				marriages.Marriages = ordered;
			}
		}

		/// <summary>
		/// Same flow as MarriagesAsync applied to DG32: per-record parse, separator cleanup,
		/// verification and reversal. A parse failure drops every record.
		/// </summary>
		private async Task RegistrationPlacesAsync(IDocument document)
		{
			IRegistrationPlaces registrationPlaces = document as IRegistrationPlaces;

			if (registrationPlaces != null)
			{
				LogHelper.Log("[MrtdContext][RegistrationPlacesAsync]Read DG32");

				Registrations values = new Registrations();
				int i = 0;
				IEnumerable<byte[]> records = await GetEFGroupsAsync(SFI.DataGroup32);
				if (records == null)
				{
					return;
				}

				foreach (var buffer in records)
				{
					await FileSystem.EF_dump($"d.dg32.{i}.dat", buffer);

					DataGroup32 dg = Asn1Parcer.Parce<DataGroup32>(buffer);

					if (dg == null)
					{
						LogHelper.Log("[MrtdContext][RegistrationPlacesAsync]DG32 error format");
						return;
					}

					string value = dg.Notation.Text.Replace("<<", " ").Replace("<", " ");
					DateTime? date = dg.Notation.DateOfChange;

					ISignatureInformation signature = await VerificationContext.VerifyDataGroupAsync(SFI.DataGroup32, buffer);

					var registration = new Registration { Date = date, Value = value };

					registration.Signature = signature;

					values.Add(registration);

					i++;
				}

				// source is descending, convert to ascending
				Registrations ordered = new Registrations();
				foreach (var item in Enumerable.Reverse(values).ToList())
				{
					ordered.Add(item);
				}

				registrationPlaces.RegistrationPlaces = ordered;
			}
		}

		/// <summary>
		/// Reads DG34 and reduces it to one RegistrationTaxModel. Exceptions are logged with the
		/// raw data in hex.
		/// </summary>
		private async Task RegistrationTaxAsync(IDocument document)
		{
			IRegistrationTax registrationTax = document as IRegistrationTax;

			if (registrationTax != null)
			{
				LogHelper.Log("[MrtdContext][RegistrationTaxAsync]Read DG34");

				using (EFResponse response = await ReadEFAsync(SFI.DataGroup34))//регистрационный номер налогоплательщика (идентификационный номер налогоплательщика)(заполняется при его наличии)
				{
					if (response.IsOk)
					{
						try
						{
							await FileSystem.EF_dump("ed.dg34.dat", response.Data);

							LogHelper.Log("[MrtdContext][RegistrationTaxAsync]Read DG34 -GetDataGroup-");
							DataGroup34 dg = Asn1Parcer.Parce<DataGroup34>(response.Data);

							if (dg == null)
							{
								LogHelper.Log("[MrtdContext][RegistrationTaxAsync]DG34 error format");
							}
							else
							{
								var reg = new Core.Model.RegistrationTaxModel();

								if (!String.IsNullOrWhiteSpace(dg.Notation.Number))
								{
									reg.Number = dg.Notation.Number;
									reg.IsValid = true;

								}
								else if (!String.IsNullOrWhiteSpace(dg.Notation.Renoncement?.DocNumber))
								{
									// A renunciation document number counts as valid and rejected.
									// A missing renunciation date becomes DateTime.MinValue.
									reg.IsRejected = reg.IsValid = true;
									reg.RejectionNumber = dg.Notation.Renoncement.DocNumber;
									reg.RejectionDate = dg.Notation.Renoncement.Date ?? DateTime.MinValue;
								}
								else if (dg.Notation.Number == String.Empty)
								{
									// Only an exactly empty Number lands here. A null Number with
									// no renunciation, or a whitespace-only one, leaves the model
									// at its defaults, and it is still assigned below.
									reg.IsRejected = reg.IsValid = true;
								}

								registrationTax.RegistrationTax = reg;
							}

						}
						catch (Exception exc)
						{
							LogHelper.Log("Error while reading DG34 {0} \n\t\t Message: ( {1} )", exc, response.Data.ToHex());
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads DG14 and, when it holds a public key, runs chip authentication with its key info
		/// and algorithm. Returns true only after the new session is in place.
		/// </summary>
		private async Task<Boolean> ChipAuthenticationAsync()
		{
			LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]Read DataGroup14");

			using (EFResponse res14 = await ReadEFAsync(SFI.DataGroup14))
			{
				if (res14.IsOk)
				{
					await FileSystem.EF_dump("gd14.dat", res14.Data);
					LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]Parce DataGroup14");

					try
					{
						DataGroup14 dg14 = Asn1Parcer.Parce<DataGroup14>(res14.Data);

						// A null dg14 throws here, and the catch below logs it and returns false.
						if (dg14.Public != null)
						{
							LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]CreateSession(ApduContext, dg14.CA_KeyInfo, dg14.CA_Alg, dg14.Public.Data, Cookies)");

							// From here on, every APDU, including terminal authentication and the
							// DG3 read, goes through the chip authentication session.
							ApduContext = await ChipAuthenticationFactory.CreateSession(ApduContext, dg14.CA_KeyInfo, dg14.CA_Alg, dg14.Public.Data, Cookies);

							return true;
						}
					}
					catch (Exception exc)
					{
						LogHelper.Log("[MrtdContext][ChipAuthenticationAsync] {0}", exc);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Takes the identifiers from EF.CVCA in file order and uses the first one that has a
		/// stored certificate chain. That attempt's result is returned and later identifiers are
		/// not tried. Returns false when no chain is found, on read failure, or on an exception.
		/// </summary>
		private async Task<Boolean> TerminalAuthenticationAsync()
		{
			if (BSIStorage != null)
			{
				LogHelper.Log("[MrtdContext][TerminalAuthenticationAsync]Read cvcaId");

				using (EFResponse resCvca = await ReadEFAsync(SFI.EF_CVCA))
				{
					if (resCvca.IsOk)
					{
						try
						{
							await FileSystem.EF_dump("ed.cvcaId.dat", resCvca.Data);
							LogHelper.Log("[MrtdContext][TerminalAuthenticationAsync]foreach cvcaIds");

							var cvcaIds = Asn1.BSI.Utils.ParceCVCertId(resCvca.Data);
							for (int i = 0; i < cvcaIds.Length; i++)
							{
								var cvcaId = cvcaIds[i];
								var storage = BSIStorage.SequenceCrt(cvcaId);
								if (storage == null)
								{
									LogHelper.Log("[MrtdContext][FingerprintsAsync]certificate chains by ID {0} not found", cvcaId);
									continue;
								}
								LogHelper.Log("[MrtdContext][FingerprintsAsync]TA.InitializeAsync(storage[{0}])", cvcaId);
								// Runs over the context left by ChipAuthenticationAsync, so this
								// must follow a successful chip authentication.
								return await TerminalAuthentication.InitializeAsync(ApduContext, storage, Cookies);
							}
						}
						catch (Exception exc)
						{
							LogHelper.Log("Error while reading cvcaId {0} \n\t\t Message: ( {1} )", exc, resCvca.Data.ToHex());
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// DG3 is read only after chip authentication and then terminal authentication both
		/// succeed. Each stage reports Reading and Read or ReadError under its own number, and a
		/// failed stage stops the chain.
		/// </summary>
		private async Task FingerprintsAsync(IDocument document)
		{
			if (BSIStorage != null)
			{
				IFingerprintImage fingerprint = document as IFingerprintImage;

				if (fingerprint != null)
				{
					DoReadingStatus(EF_ReaderStatus.Reading, 0x7D1);

					//CA
					if (await ChipAuthenticationAsync())
					{
						DoReadingStatus(EF_ReaderStatus.Read, 0x7D1);

						//TA
						DoReadingStatus(EF_ReaderStatus.Reading, 0x7D2);

						if (await TerminalAuthenticationAsync())
						{
							DoReadingStatus(EF_ReaderStatus.Read, 0x7D2);

							//Загрузка отпечатков
							using (EFResponse response = await ReadEFAsync(SFI.DataGroup3))
							{
								if (response.IsOk)
								{
									await FileSystem.EF_dump("ed.dg3.dat", response.Data);
									LogHelper.Log("[MrtdContext][TerminalAuthenticationAsync]Parce DataGroup3");
									DataGroup3 dg = Asn1Parcer.Parce<DataGroup3>(response.Data);

									if (dg == null)
									{
										LogHelper.Log("[MrtdContext][ScanFacialImageAsync]DG3 error format");
									}
									else
									{
										if (dg.Images?.Count > 0)
										{
											Fingerprints prints = new Fingerprints();
											// Collects up to four templates. Null templates or
											// null data are skipped, and each kept buffer loses
											// its first 46 bytes as in DG2.
											foreach (TemplateBIO template in new TemplateBIO[] { dg.Images.Image0, dg.Images.Image1, dg.Images.Image2, dg.Images.Image3 })
											{
												if (template != null)
												{
													byte[] buffer = template.Data?.Skip(46)?.ToArray();

													if (buffer != null)
													{
														prints.Add(buffer);
													}
												}
											}

											fingerprint.FingerprintsImage = prints;
										}
									}
								}
							}
						}
						else
						{
							DoReadingStatus(EF_ReaderStatus.ReadError, 0x7D2, "error");
						}
					}
					else
					{
						DoReadingStatus(EF_ReaderStatus.ReadError, 0x7D1, "error");
					}
				}
			}
		}

		/// <summary>
		/// The order below matters. EF.SOD is loaded before DG1 so that ReadEFAsync can verify DG1
		/// as soon as it is read. The DG2 to DG12 readers need the model built from DG1. A failed
		/// read of EF.COM, EF.SOD, DG1 or DG13 returns null and discards anything collected so far.
		/// </summary>
		public async Task<IDocument> ScanAsync()
		{
			LogHelper.Log("[MrtdContext]create folder dump...");

			FileSystem.DumpNewFolder(); 

			LogHelper.Log("[MrtdContext]ScanAsync...");

			IDocument document = null;
			ISignatureInformation signature = null;

			//EF.COM
			LogHelper.Log("[MrtdContext][ScanAsync]Read ED.COM");

			using (EFResponse response = await ReadEFAsync(SFI.EF_COM))     //структура общих данных
			{
				if (response.IsOk)
				{
					await FileSystem.EF_dump("ed.com.dat", response.Data);

					// The parsed EF.COM is not used. Only the read must succeed.
					Asn1Parcer.Parce<EfCom>(response.Data);
				}
				else
				{
					return null;
				}
			}

			//EF.SOD
			LogHelper.Log("[MrtdContext][ScanAsync]Read EF.SOD");

			using (EFResponse response = await ReadEFAsync(SFI.EF_SOD))  //файл, используемый для загрузки, сохранения и проверки подписанного объекта безопасности.
			{
				if (response.IsOk)
				{
					await FileSystem.EF_dump("ed.sod.dat", response.Data);

					var sod = Asn1Parcer.Parce<SecurityObjectDocument>(response.Data);

					// The signature from the security object is kept so it can be attached to the
					// model once DG1 has decided its type.
					signature = await VerificationContext.LoadSodAsync(sod.CMS);
				}
				else
				{
					return null;
				}
			}

			//DG1
			LogHelper.Log("[MrtdContext][ScanAsync]Read DG1");

			using (EFResponse response = await ReadEFAsync(SFI.DataGroup1))  //mrz
			{
				if (response.IsOk)
				{
					await FileSystem.EF_dump("ed.dg1.dat", response.Data);

					var dg = Asn1Parcer.Parce<DataGroup1>(response.Data);

					var mrz = new MrzModel(dg.Mrz);

					LogHelper.Log("[MrtdContext][ScanAsync]DocumentDefinition");

					document = DoDocumentInstallation(mrz);     //получили документ(ы)

					// An unhandled MRZ document type ends the scan with null, and no optional
					// group is read.
					if (document == null) return null;          //документ не был определён (но MRZ слова не сказал)

					ISODInfo info = document as ISODInfo;

					if (info != null)
					{
						info.Signature = signature;
					}
				}
				else
				{
					return null;
				}
			}

			
			//DG2
			await ScanFacialImageAsync(document);
			
			//DG5
			await DisplayedPortraitAsync(document);

			//DG7
			await DisplayedSignatureAsync(document);

			//DG11
			await PersonalDetailsAsync(document);

			//DG12
			await DocumentDetailsAsync(document);
			

			//DG13
			LogHelper.Log("[MrtdContext][ScanAsync]Read DG13");

			using (EFResponse response = await ReadEFAsync(SFI.DataGroup13))  //Параметр LDS расширения DG13 (опционально)
			{
				if (response.IsOk)
				{
					await FileSystem.EF_dump("ed.dstu.dat", response.Data);

					DataGroup13 dg13 = Asn1Parcer.Parce<DataGroup13>(response.Data);

					// DG13 carries its own CMS, which is loaded as a second signature and attached
					// only to models implementing IDSTUInfo.
					ISignatureInformation ldsSignature = await VerificationContext.LoadDstuAsync(dg13.CMS);

					IDSTUInfo info = document as IDSTUInfo;

					if (info != null)
					{
						info.Signature = ldsSignature;
					}
				}
				else
				{
					return null;
				}
			}

			//DG32
			await RegistrationPlacesAsync(document);

			//DG33
			await MarriagesAsync(document);

			//DG34
			await RegistrationTaxAsync(document);

			//CA + TA
			await FingerprintsAsync(document);

			// Fixes an expiry whose century is wrong, taking the century from the issue date. For
			// example, an issue date in 2019 and an expiry in 1929 give 2019 / 100 * 100 + 29 =
			// 2029.
			IDocumentDetails localDocDetail = document as IDocumentDetails;

			if (localDocDetail != null && localDocDetail.DateOfIssue > document.Expiry)
			{
				//Распространенная ошибка в Expiry для документов OVI
				var date = document.Expiry;

				document.Expiry = new DateTime(localDocDetail.DateOfIssue.Year / 100 * 100 + date.Year % 100, date.Month, date.Day);
			}


			// A second fix for models without a later issue date. With a birth in 1985 and an
			// expiry in 1929, the expiry becomes 2000 + 29 = 2029.
			if (document.Birth > document.Expiry)
			{
				var date = document.Expiry;

				document.Expiry = new DateTime(2000 + date.Year % 100, date.Month, date.Day);

				if (!(document is IDocumentDetails))
				{
					// Models without DG12 details get an issue date of ten years before the
					// corrected expiry, so 2029-06-01 gives 2019-06-01.
					document.DateOfIssue = document.Expiry.AddYears(-10);
				}
			}

			return document;
		}

		protected override void Dispose(bool disposing)
		{
			// Only drops the reference. Nothing is called on the context object here.
			ApduContext = null;

			base.Dispose(disposing);
		}

		#region change pin

		/// <summary>
		/// PIN1 and PUK1 access types use one builder and PIN2 and PUK2 use the other. Any other
		/// access type completes with false and sends nothing.
		/// </summary>
		public Task<bool> ChangePinPuk(String pin, String puk, AccessType accessType)
		{
			switch (accessType)
			{
				case AccessType.PacePin1:
				case AccessType.PacePuk1:
					return ChangePinPuk1Async(pin, puk);

				case AccessType.PacePin2:
				case AccessType.PacePuk2:
					return ChangePinPuk2Async(pin, puk);
			}

			return Task.FromResult(false);
		}

		/// <summary>
		/// Builds a tag byte followed by the raw UTF-8 bytes for each value, with no length byte,
		/// and sends it over the current ApduContext. The result is just the response's IsOk.
		/// </summary>
		private async Task<bool> ChangePinPuk1Async(string pin, string puk)
		{
			var data = new List<byte>();
			data.Add(0x81);                                 //новый PIN
			data.AddRange(Encoding.UTF8.GetBytes(pin));

			data.Add(0x83);                                 //новый PUK
			data.AddRange(Encoding.UTF8.GetBytes(puk));

			var res = await ApduContext.TransmitAsync(new ApduCommand(0xC, 0x14, 0, 0, data.ToArray(), 0));
			return res.IsOk;
		}

		/// <summary>
		/// Identical to ChangePinPuk1Async except for the two tag bytes.
		/// </summary>
		private async Task<bool> ChangePinPuk2Async(string pin, string puk)
		{
			var data = new List<byte>();
			data.Add(0x85);                                 //новый PIN
			data.AddRange(Encoding.UTF8.GetBytes(pin));

			data.Add(0x87);                                 //новый PUK
			data.AddRange(Encoding.UTF8.GetBytes(puk));

			var res = await ApduContext.TransmitAsync(new ApduCommand(0xC, 0x14, 0, 0, data.ToArray(), 0));
			return res.IsOk;
		}

		#endregion

		/// <summary>
		/// Fills VerifiedDataGroups once per process, before any instance can call
		/// VerifyDataGroupAsync.
		/// </summary>
		static MrtdContext()
		{
			var list = new List<int>();
			list.Add(SFI.DataGroup1);
			list.Add(SFI.DataGroup2);
			list.Add(SFI.DataGroup3);
			list.Add(SFI.DataGroup5);
			list.Add(SFI.DataGroup7);
			list.Add(SFI.DataGroup11);
			list.Add(SFI.DataGroup12);
			list.Add(SFI.DataGroup13);
			list.Add(SFI.DataGroup32);
			list.Add(SFI.DataGroup33);
			list.Add(SFI.DataGroup34);
			VerifiedDataGroups = list;
		}
	}
}
