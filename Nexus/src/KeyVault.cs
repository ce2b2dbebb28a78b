/*
 * Holds one process-wide AES key pair and negotiates it with a relay server when it is read while
 * no valid key is flagged. Reading AESKeyPair fetches the server's RSA public key, RSA-encrypts a
 * fresh AES pair together with the model's secret, and posts it under the model's id. The pair is
 * stored and marked valid only if the server accepts it. SetModel must run before the first read,
 * since negotiation reads the model's proxy, server, secret and id. One lock guards all this
 * state, so concurrent readers wait while a single negotiation runs, and setting IsValid to false
 * makes the next read negotiate again.
 */
using SecurityCore;
using Nexus.MessageRelay;

namespace Nexus
{
	public static class KeyVault
	{
		private static bool _keyValid;
		private static AESKeyPair _aesKeyPair;
		private static RelayModel _relayModel;

		private static readonly MsgHandler MessageHandler;
		private static readonly object Lock;

		static KeyVault()
		{
			Lock = new object();
			MessageHandler = new MsgHandler();
		}

		public static bool IsValid
		{
			get { lock(Lock){ return _keyValid;} }
			set { lock(Lock){ _keyValid = value;} }
		}

		public static void SetModel(RelayModel model)
		{
			lock (Lock)
			{
				_relayModel = model;
			}
		}

		public static AESKeyPair AESKeyPair
		{
			get
			{
				lock (Lock)
				{
					// Because negotiation runs inside the lock, a failure throws out of this
					// getter and leaves the previous pair and the invalid flag unchanged.
					NegotiateKey();
					return _aesKeyPair;
				}
			}
		}

		private static void NegotiateKey()
		{
			if (!_keyValid)
			{
				using (var message = new Message())
				{
					message.Proxy = _relayModel.Proxy;
					message.Url = _relayModel.Server;
					var rsaEncrypter = new RSAClient();

					byte[] data;
					var reason = (ErrorReason)message.GetPublicKey(out data);
					// Any result other than Success is sent as a fatal diagnostic and flushed,
					// then thrown.
					if(reason != ErrorReason.Success)
					{
						var reasonString = $"KeyVault.NegotiateKey ({reason}): Internal Server error in GetPublicKey, try again later.";
						MessageHandler.Send(new DiagnosticMsg(MsgType.Fatal, reasonString, null));
						MessageHandler.SendMessages();
						throw new RelayErrorException(reasonString);
					}
					var key = new RSAKey { Memento = data };
					rsaEncrypter.RSAKey = key;

					var envelope = new Envelope();
					var keyPair = new AESManager();
					envelope.AESKeyPair = keyPair.AESKeyPair;
					envelope.Secret = _relayModel.GetSecret();
					data = rsaEncrypter.EncryptEnvelope(envelope);

					reason = (ErrorReason)message.SetKey(_relayModel.Id, data);
					// SetKey failures are reported and flushed here before the switch turns them
					// into exceptions; NoLongerAvailableError and unknown codes share the generic
					// message.
					if (reason != ErrorReason.Success)
					{
						MessageHandler.Send(new DiagnosticMsg(MsgType.Fatal, $"KeyVault.NegotiateKey ({reason}): Internal Server error in SetKey, try again later.", null));
						MessageHandler.SendMessages();
					}
					switch (reason)
					{
						case ErrorReason.ClientError:
							throw new RelayErrorException("The client id or the secret supplied was incorrect, the server refused it. Please contact support");
						case ErrorReason.ServerError:
							throw new RelayErrorException("Internal Server error in SetKey.");
						case ErrorReason.NoLongerAvailableError:
						default:
							throw new RelayErrorException("Unknown server error in SetKey.");
						case ErrorReason.Success:
							// The new pair is stored only here, after the server has accepted it.
							_aesKeyPair = keyPair.AESKeyPair;
							_keyValid = true;
							break;
					}
				}
			}
		}

	}
}
