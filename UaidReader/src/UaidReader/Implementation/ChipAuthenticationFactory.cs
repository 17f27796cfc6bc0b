/*
 * Runs the terminal side of chip authentication over an existing APDU context and returns a new
 * session context keyed from the resulting shared secret. CreateSession picks a private routine
 * from the key type and cipher. Each routine generates an ephemeral key pair, records a value
 * derived from that public key in the caller's cookies dictionary, and sends the public key to the
 * chip. It then computes the shared secret with the chip's public key. The new session wraps the
 * inner context of a CryptApduContext, so any other context type throws, but only after the key
 * has already been sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UaidReader.Abstraction;
using UaidReader.ElementaryFiles;
using UaidReader.Extensions;

namespace UaidReader.Implementation
{
	public static class ChipAuthenticationFactory
	{
		/// <summary>
		/// Each ECDH routine wraps one of these byte strings in tag 0x80 as the data of its MSE SET
		/// AT command.
		/// </summary>
		static readonly byte[] CA_ECDH_3DES_CBC_CBC = new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x02, 0x01 };
		static readonly byte[] CA_ECDH_AES_CBC_CMAC_128 = new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x02, 0x02 };
		static readonly byte[] CA_DH_3DES_CBC_CBC = new byte[] { 0x04, 0x00, 0x7F, 0x00, 0x07, 0x02, 0x02, 0x03, 0x01, 0x01 };
		private async static Task<IApduContext> CreateSessionECDH_AES(IApduContext context, byte[] pubkey, Dictionary<int, byte[]> cookies)
		{
			// Step 1
			var mseResult = await context.TransmitAsync(new Apdu.ApduCommand(0x00, 0x22, 0x41, 0xA4, Asn1.Utils.AddTag(0x80, CA_ECDH_AES_CBC_CMAC_128)));
			// A failed MSE throws before any key pair is generated, so the cookie is left
			// untouched.
			if (!mseResult.IsOk) throw new Exception("CA. Set up CA_ECDH_AES_CBC_CMAC_128");

			// Step 2
			using (var dh = Crypto.CreateECDH())
			{
				var publicKey = dh.GenerateKey();
				// Keeps the first half of the key after its leading byte. For a 65-byte point,
				// TakeArray(1, 32) takes bytes 1..32, the X coordinate.
				cookies[MrtdContext.COOKIES_INDEX_CA_PK_PCD] = publicKey.TakeArray(1, publicKey.Length / 2); // record
				// The full public key goes to the chip, not the trimmed cookie value; it is nested
				// as tag 0x80 inside tag 0x7C.
				var data = Asn1.Utils.AddTag(0x7C, Asn1.Utils.AddTag(0x80, publicKey));
				var pkResult = await context.TransmitAsync(new Apdu.ApduCommand(0x00, 0x86, 0x00, 0x00, data));
				if (!pkResult.IsOk) throw new Exception("CA. Send public key");

				// Step 3
				var sharedSecret = dh.Compute(pubkey);

				// Only a CryptApduContext exposes the inner channel the new session wraps. Any
				// other context falls through to the throw after the using block disposes the key.
				if (context is CryptApduContext cryptContext)
				{
					// 16 is the AES key length in bytes (128 bits).
					return new AESSessionContext(cryptContext.InternalContext, 16, sharedSecret);
				}
			}
			throw new Exception("CA. unsupported algorithm");
		}

		/// <summary>
		/// Same three steps as the AES routine; only the protocol bytes and the session type
		/// differ, and the 3DES session takes no key length.
		/// </summary>
		private async static Task<IApduContext> CreateSessionECDH_3DES(IApduContext context, byte[] pubkey, Dictionary<int, byte[]> cookies)
		{
			// Step 1
			var mseResult = await context.TransmitAsync(new Apdu.ApduCommand(0x00, 0x22, 0x41, 0xA4, Asn1.Utils.AddTag(0x80, CA_ECDH_3DES_CBC_CBC)));
			if (!mseResult.IsOk) throw new Exception("CA. Set up CA_ECDH_3DES_CBC_CBC");

			// Step 2
			using (var dh = Crypto.CreateECDH())
			{
				var publicKey = dh.GenerateKey();
				cookies[MrtdContext.COOKIES_INDEX_CA_PK_PCD] = publicKey.TakeArray(1, publicKey.Length / 2); // record
				var data = Asn1.Utils.AddTag(0x7C, Asn1.Utils.AddTag(0x80, publicKey));
				var pkResult = await context.TransmitAsync(new Apdu.ApduCommand(0x00, 0x86, 0x00, 0x00, data));
				if (!pkResult.IsOk) throw new Exception("CA. Send public key");

				// Step 3
				var sharedSecret = dh.Compute(pubkey);

				if (context is CryptApduContext cryptContext)
				{
					return new TripleDESSessionContext(cryptContext.InternalContext, sharedSecret);
				}
			}
			throw new Exception("CA. unsupported algorithm");
		}

		private async static Task<IApduContext> CreateSessionDH_3DES(IApduContext context, byte[] pubkey, Dictionary<int, byte[]> cookies)
		{
			// The DH routine has no separate MSE step: the public key itself is sent in tag 0x91
			// of an MSE command with P2 0xA6, not by GENERAL AUTHENTICATE.
			using (var dh = Crypto.CreateDH())
			{
				var publicKey = dh.GenerateKey();
				using (var sha1 = Crypto.CreateSha1())
				{
					// Unlike the ECDH routines, which store half the raw key, this stores the
					// SHA-1 hash of the whole public key.
					cookies[MrtdContext.COOKIES_INDEX_CA_PK_PCD] = sha1.ComputeHash(publicKey); // record
				}
				var data = Asn1.Utils.AddTag(0x91, publicKey);
				var pkResult = await context.TransmitAsync(new Apdu.ApduCommand(0x00, 0x22, 0x41, 0xA6, data));
				if (!pkResult.IsOk) throw new Exception("CA. Send public key");

				// Compute
				var sharedSecret = dh.Compute(pubkey);

				if (context is CryptApduContext cryptContext)
				{
					return new TripleDESSessionContext(cryptContext.InternalContext, sharedSecret);
				}
			}
			throw new Exception("CA. unsupported algorithm");
		}

		/// <summary>
		/// Dispatches on key type and cipher. ECDH supports AES or 3DES, DH supports 3DES only.
		/// Every other pair throws. Writes the COOKIES_INDEX_CA_PK_PCD cookie, overwriting any
		/// earlier value.
		/// </summary>
		public async static Task<IApduContext> CreateSession(IApduContext context, KeyInfo keyInfo, AlgInfo algInfo, byte[] pubkey, Dictionary<int, byte[]> cookies)
		{
			if (keyInfo == KeyInfo.ECDH)
			{
				if (algInfo == AlgInfo.AES) //ECDH, AES
				{
					LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]CreateSessionECDH_AES(context, pubkey, cookies)");
					return await CreateSessionECDH_AES(context, pubkey, cookies);
				}
				else if (algInfo == AlgInfo.TripleDES) //ECDH, 3DES
				{
					LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]CreateSessionECDH_3DES(context, pubkey, cookies)");
					return await CreateSessionECDH_3DES(context, pubkey, cookies);
				}
			}
			else if (keyInfo == KeyInfo.DH)
			{
				if (algInfo == AlgInfo.TripleDES) //DH, 3DES
				{
					LogHelper.Log("[MrtdContext][ChipAuthenticationAsync]CreateSessionDH_3DES(context, data, cookies)");
					// Only the DH path strips an outer tag from the chip's key before use; the
					// ECDH routines receive pubkey exactly as passed in.
					byte[] actualPubkey = Asn1.Utils.SkipTag(pubkey);
					return await CreateSessionDH_3DES(context, actualPubkey, cookies);
				}
			}
			// Reached for ECDH with a cipher other than AES or 3DES, for DH with anything but
			// 3DES, and for any other key type.
			throw new Exception("CA. unsupported algorithm");
		}
	}
}
