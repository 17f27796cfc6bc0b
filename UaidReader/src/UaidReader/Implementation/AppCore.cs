/*
 * Relays device events from the reader manager, and the events of the current card session's
 * MrtdContext, to its own subscribers under this object as sender. CheckCardAsync must succeed
 * before ScanAsync or ChangePinPuk can do anything. It reconnects the card, disposes the previous
 * context, builds a new one over a plain ApduContext and authenticates it with the key. ScanAsync
 * keeps the document it reads in Document, which each new session clears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Asn1.Abstraction;
using BSI.Abstraction;
using UaidReader.Abstraction;
using UaidReader.Common;

namespace UaidReader.Implementation
{
	/// <summary>
	/// Joins the reader manager with one MrtdContext per card session and relays their events.
	/// </summary>
	public class AppCore : IAppCore
	{
		readonly ICardReaderManager Manager;

		readonly IParcerContext Parcer;

		readonly IVerificationContext Verification;

		readonly IStorage BSIStorage;

		MrtdContext Context;

		public event EventHandler<ICardReaderDevice> DeviceAdded;
		public event EventHandler<ICardReaderDevice> DeviceRemoved;
		public event EventHandler<MrtdDocumentEventArgs> DocumentInstallation;
		public event EventHandler<MrtdReaderStatusEventArgs> ReadingStatus;
		public event EventHandler<EventArgs> CardAuthenticationComplite;

		public AppCore(ICardReaderManager manager, IParcerContext parcer, IVerificationContext verification, IStorage bsi)
		{
			Manager = manager ?? throw new ArgumentNullException(nameof(manager));
			Parcer = parcer ?? throw new ArgumentNullException(nameof(parcer));
			Verification = verification ?? throw new ArgumentNullException(nameof(verification));
			// BSIStorage is the only dependency not checked for null; it is passed on to each
			// MrtdContext as given.
			BSIStorage = bsi;

			Manager.DeviceAdded += (s, e) => DeviceAdded?.Invoke(this, e.Device);
			Manager.DeviceRemoved += (s, e) => DeviceRemoved?.Invoke(this, e.Device);
		}

		public IEnumerable<ICardReaderDevice> CardReaderDevices => Manager.Devices;

		public IDocument Document { get; private set; }

		/// <summary>
		/// Opens a new session with the card: the card is reset, then authenticated with the key.
		/// Access errors (AccessException, CardLockException) reach the caller.
		/// </summary>
		public async Task<bool> CheckCardAsync(IConnection cardConnection, KeyMaterial key)
		{
			// A false result means no session was attempted, and the previous context and document
			// stay as they were.
			if (cardConnection == null || !cardConnection.Reconnect())
			{
				return false;
			}

			// The old session is disposed and its document dropped before the new one starts, so
			// Document never belongs to an earlier card.
			Context?.Dispose();
			Document = null;

			Context = new MrtdContext(new ApduContext(cardConnection), Parcer, Verification, BSIStorage);
			Context.DocumentInstallation += (s, e) => DocumentInstallation?.Invoke(this, e);
			Context.ReadingStatus += (s, e) => ReadingStatus?.Invoke(this, e);
			Context.CardAuthenticationComplite += (s, e) => CardAuthenticationComplite?.Invoke(this, e);

			// If authentication throws, Context already refers to the new context and the
			// exception reaches the caller.
			await Context.InitializeAsync(key);

			return true;
		}

		public async Task<IDocument> ScanAsync()
		{
			if (Context == null)
			{
				return null;
			}

			Document = await Context.ScanAsync();

			return Document;
		}

		public Task<bool> ChangePinPuk(string pin, string puk, AccessType accessType)
		{
			// Without a session the result is an already completed task holding false.
			return Context?.ChangePinPuk(pin, puk, accessType) ?? Task.FromResult(false);
		}
	}
}
