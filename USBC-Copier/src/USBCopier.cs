using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Resources;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace USBClipboard
{
	/// <summary>
	/// This class handles the protocol for sending clipboard data to and from the peer.
	/// Sent data is optionally encrypted and compressed.
	/// </summary>
	class USBCopier
	{
		private USBClipboardDeviceInterface USBDevice;
		private MainForm CallerForm;
		private EventWriter DebugLogEvents;
		private EventWriter UserLogEvents;

		/// <summary>
		/// USBCopier constructor.
		/// </summary>
		/// <param name="Caller"></param>
		/// <param name="Device"></param>
		/// <param name="Events"></param>
		public USBCopier( MainForm Caller, USBClipboardDeviceInterface Device, EventWriter Events, EventWriter DebugEvents )
		{
			this.USBDevice = Device;
			this.UserLogEvents = Events;
			this.DebugLogEvents = DebugEvents;
			CallerForm = Caller;
			// Registration runs in the constructor, so every handler exists before the first send
			// or receive.
			this.RegisterCopierHandlers();
		}
		/// <summary>
		/// RegisterCopierHandlers - register a handler for each supported format.
		/// </summary>
		private void RegisterCopierHandlers()
		{
			// Each handler is stored in a static field. Constructing a second USBCopier replaces
			// the handlers of the first, including those bound to CallerForm.
			ClipboardTextHandler.TheTextHandler = new ClipboardTextHandler();

			ClipboardRTFHandler.TheRTFHandler = new ClipboardRTFHandler();

			ClipboardHTMLHandler.TheHTMLHandler = new ClipboardHTMLHandler();

			ClipboardFileNameHandler.TheFileNameHandler = new ClipboardFileNameHandler();

			ClipboardUnicodeHandler.TheUnicodeHandler = new ClipboardUnicodeHandler();

			ClipboardOEMTextHandler.TheOEMTextHandler = new ClipboardOEMTextHandler();

			ClipboardStringHandler.TheStringHandler = new ClipboardStringHandler();

			ClipboardFileNameWHandler.TheFileNameWHandler = new ClipboardFileNameWHandler();

			ClipboardBitmapHandler.TheBitmapHandler = new ClipboardBitmapHandler();

			ClipboardDIBHandler.TheDIBHandler = new ClipboardDIBHandler();

			ClipboardCSVHandler.TheCSVHandler = new ClipboardCSVHandler();

			ClipboardFileDropHandler.TheFileDropHandler = new ClipboardFileDropHandler(CallerForm, DebugLogEvents);

			ClipboardFileGroupDescriptorHandler.TheFileGroupHandler =
				new ClipboardFileGroupDescriptorHandler(CallerForm, DebugLogEvents);

			ClipboardEnhancedMetafileHandler.TheEnhancedMetafileHandler =
				new ClipboardEnhancedMetafileHandler(CallerForm, DebugLogEvents);

			ClipboardMetafilePictHandler.TheMetafilePictHandler = new ClipboardMetafilePictHandler();

			ClipboardUnimplementedHandler.TheUnimplementedHandler = new ClipboardUnimplementedHandler();

			ClipboardUnknownFormatHandler.TheUnknownHandler = new ClipboardUnknownFormatHandler();
		}
		/// <summary>
		/// SendClipboardHeader() - send the header, the first four bytes of which
		/// are the unencrypted length, followed by the Initialisation Vector.
		/// The initialisation vector is needed in advance to decrypt the data.
		/// </summary>
		/// <param name="Length">Length of the clipboard data to send.</param>
		/// <param name="InitialisationVector">Initialisation vector for encryption.</param>
		private Boolean SendClipboardHeader(UInt32 Length, Byte[] InitialisationVector)
		{
			// The IV is exactly one cipher block long. The receiver sizes its header from the same
			// block size, so both ends must agree on it. With a four-byte length and a 16-byte
			// block, the header is 20 bytes.
			UInt32 IVLength = System.Convert.ToUInt32(Encryption.GetBlockSize());
			Byte[] Header = new Byte[NOBBackgroundThread.SizeLength + IVLength];
			UInt32 UsedBytes = 0;
			UInt32 BytesWritten = 0;
			String DebugString = "";

			// Write four bytes containing the unencrypted length of the clipboard data, and the IV.
			Misc.SetLength(Length, ref Header, ref UsedBytes);
			// The IV starts right after the length field, at offset SizeLength.
			// InitialisationVector must hold at least one block.
			for (int i = 0; i < Encryption.GetBlockSize(); i++)
			{
				Header[i + NOBBackgroundThread.SizeLength] = InitialisationVector[i];
			}

			// Only the first eight bytes are logged, so the header must be at least eight bytes
			// long.
			DebugString = string.Format("BULK OUT   Clipboard header={0},{1},{2},{3},{4},{5},{6},{7} ...",
				Header[0], Header[1], Header[2], Header[3], Header[4], Header[5], Header[6], Header[7]);
			DebugLogEvents.Write(DebugString);

			Boolean Ret = USBDevice.USBDevice.BulkWrite(ref Header, (UInt32)Header.Length, ref BytesWritten, false);

			DebugString = string.Format("BULK OUT   Clipboard header length={0}, written={1}.",
				Header.Length, BytesWritten);
			DebugLogEvents.Write(DebugString);

			return Ret;
		}
		/// <summary>
		/// Take the contents of the clipboard, encrypt and send to the peer USB.
		/// </summary>
		/// <param name="EncryptKey">Key for encryption</param>
		/// <param name="AlertUser">Do NOT play sound alert. True if unsuccessful.</param>
		/// <returns>status message describing the result</returns>
		public String SendClipboard( IDKey EncryptKey, ref Boolean AlertUser )
		{
			// AlertUser stays true on every early return and is cleared only after the data write
			// succeeds.
			AlertUser = true;
			Boolean Result = false;
			String DBGMsg = "";
			IDataObject data = Clipboard.GetDataObject();
			char[] Format = new char[0];
			Byte[] FormatData = new Byte[0];
			Byte[] SendData = new Byte[0];
			// With encryption off this stays all zero, but the header still carries a full block
			// so its layout never changes.
			Byte[] IV = new Byte[Encryption.GetBlockSize()];
			UInt32 SentSize = 0;
			Int32 Length = 0;

			CallerForm.AllowCancel(true);
			List<ClipboardBuffer> ClipboardBuffers = new List<ClipboardBuffer>();
			// false leaves out formats that are only reachable by automatic conversion.
			String[] Formats = data.GetFormats(false);

			// WhitelistFormats may shrink Formats in place. A false result means no permitted
			// format remains.
			if (!ClipboardFormatHandler.WhitelistFormats(ref Formats, CallerForm.Config.ShareFormatText))
			{
				return Strings.NothingToCopy;
			}
			Int32 CompletedLength = 0;

			// Iterate through the list of formats and copy each of them into the linear buffer.
			// Format length, format name, data length, data, etc...
			CallerForm.StatusMessage("Calculating the required buffer size ...");
			// This first pass only measures, so the size limit is checked before any data is
			// fetched. It counts the same record layout as the second pass: length field, name,
			// length field, data. With a four-byte length field, a 4-character name and 100 bytes
			// of data add 112.
			foreach (String TypeToCopy in Formats)
			{
				if (CallerForm.CopyCancelled())
				{
					CallerForm.ClearCancelRequest();
					return Strings.Cancelled;
				}

				if (data.GetDataPresent(TypeToCopy))
				{
					Length = ClipboardFormatHandler.GetHandler(TypeToCopy).GetClipboardSize(ref data);
					DBGMsg = string.Format("CLIPBOARD  SEND Format count ({0}).",
							TypeToCopy);
					DebugLogEvents.Write(DBGMsg);
					if (Length > 0)
					{
						Format = TypeToCopy.ToCharArray();
						CompletedLength += Length + System.Convert.ToInt32(NOBBackgroundThread.SizeLength);
						CompletedLength += Format.Length + System.Convert.ToInt32(NOBBackgroundThread.SizeLength);
					}
					else if (TypeToCopy.Equals(DataFormats.FileDrop))
					{
						// A file drop that measures as empty aborts the whole copy rather than
						// sending the other formats without it.
						return Strings.UnableToCopyAFile;
					}
				}
				System.GC.Collect();
			}

			// Check that we are sending only as much as the peer can handle.
			if (CallerForm.Config.ExceedsCopyLimit(CompletedLength) && !CallerForm.OverrideRequestPending())
			{
				DBGMsg = string.Format("BULK OUT   Exceeded maximum ({0}/{1}).", CompletedLength, CallerForm.Config.CopySizeLimit());
				DebugLogEvents.Write(DBGMsg);

				return Strings.TooLarge + Misc.FormatWithMultipliers(CompletedLength, true, false) + "Bytes" +
						Strings.TooLargeComparison + Misc.FormatWithMultipliers(CallerForm.Config.CopySizeLimit(), true, false) + Strings.TooLargeComparedTo;
			}

			CallerForm.StatusMessage("Copying the clipboard data to the USB buffer ...");
			LogCopy(Formats, CompletedLength, true);

			// Once the limit check has passed, override is withdrawn. Cancel stays allowed and is
			// polled in each loop below.
			CallerForm.AllowOverride(false);
			CallerForm.AllowCancel(true);
			foreach (String TypeToCopy in Formats)
			{
				if (CallerForm.CopyCancelled())
				{
					CallerForm.ClearCancelRequest();
					return Strings.Cancelled;
				}

				if (data.GetDataPresent(TypeToCopy))
				{
					FormatData = ClipboardFormatHandler.GetHandler(TypeToCopy).GetClipboard(ref data);
					DBGMsg = string.Format("CLIPBOARD  SEND Format ({0}).",
							TypeToCopy);
					DebugLogEvents.Write(DBGMsg);
					if (FormatData.Length != 0)
					{
						Format = TypeToCopy.ToCharArray();
						ClipboardBuffer ThisBuffer = new ClipboardBuffer();

						ThisBuffer.Buffer = FormatData;
						ThisBuffer.Format = Format;

						ClipboardBuffers.Add(ThisBuffer);

						DBGMsg = string.Format("CLIPBOARD  SEND Format ({0}), Format Length ({1}), Buffer Length ({2}).",
							TypeToCopy, ThisBuffer.Format.Length, ThisBuffer.Buffer.Length);
						DebugLogEvents.Write(DBGMsg);
					}
					else if (TypeToCopy.Equals(DataFormats.FileDrop))
					{
						return Strings.UnableToCopyAFile;
					}
					// The reference is dropped before collecting, so only one format's data is
					// held outside ClipboardBuffers at a time.
					FormatData = new byte[0];
					System.GC.Collect();
				}
			}
			// Reached when every present format returned empty data.
			if (ClipboardBuffers.Count <= 0)
			{
				return Strings.NothingToCopy;
			}
			else
			{
				Int32 SizeToCopy = 0;
				UInt32 SizeCount = 0;

				// Linearise the list.
				foreach (ClipboardBuffer SizeBuff in ClipboardBuffers)
				{
					// Format length, format name, data length, data
					SizeToCopy += System.Convert.ToInt32(NOBBackgroundThread.SizeLength) + SizeBuff.Buffer.Length +
						System.Convert.ToInt32(NOBBackgroundThread.SizeLength) + SizeBuff.Format.Length;
				}
				// Sized exactly from the record layout. SizeCount must end equal to SizeToCopy.
				SendData = new Byte[SizeToCopy];

				foreach (ClipboardBuffer Buff in ClipboardBuffers)
				{
					if (CallerForm.CopyCancelled())
					{
						CallerForm.ClearCancelRequest();
						return Strings.Cancelled;
					}

					// SetLength writes the length field at SizeCount and advances it past the
					// field, so the name follows directly.
					Misc.SetLength(System.Convert.ToUInt32( Buff.Format.Length), ref SendData, ref SizeCount);
					for (int x = 0; x < Buff.Format.Length; x++)
					{
						// Each char is cut to its low byte. The receiver decodes names as ASCII,
						// so format names must be ASCII to arrive intact.
						SendData[SizeCount + x] = (Byte)Buff.Format[x];
					}
					SizeCount += System.Convert.ToUInt32(Buff.Format.Length);

					Misc.SetLength(System.Convert.ToUInt32(Buff.Buffer.Length), ref SendData, ref SizeCount);
					for (int x = 0; x < Buff.Buffer.Length; x++)
					{
						SendData[SizeCount + x] = Buff.Buffer[x];
					}
					SizeCount += System.Convert.ToUInt32(Buff.Buffer.Length);
				}

				// Free the copied data as soon as possible to make more space available.
				ClipboardBuffers.Clear();
				System.GC.Collect();

				if (SendData.Length != 0)
				{
					Boolean Control = false;

					// Perform optional encryption, compression or both of the formatted data.
					DBGMsg = string.Format("BULK OUT   Encryption={0}.",
						CallerForm.Config.Encryption());
					DebugLogEvents.Write(DBGMsg);

					// With encryption off, the plain buffer is sent as it is.
					if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
					{
						Control = true;
					}
					else if (EncryptKey != null)
					{
						try
						{
							// A fresh IV is made for each send. It travels in the header because
							// the receiver needs it before decrypting.
							IV = Encryption.GetIV();
							// EncryptBuffer replaces SendData. The length sent in the header is
							// therefore the size after encryption and compression, which the
							// receiver allocates and reads as one block.
							Control = Encryption.EncryptBuffer( ref SendData, IV, EncryptKey.Key,
								CallerForm.Config.UseEncryption(), CallerForm.Config.UseCompression());
						}
						catch (Exception)
						{
							return Strings.EncryptionFailure;
						}
					}
					else
					{
						return Strings.NoEncryptionKey;
					}
					if (Control)
					{
						// The order is fixed: notify the peer, wait for READY_TO_SEND_CB, send the
						// header, then the data. The peer sizes its receive buffer from the
						// header.
						if (USBDevice.SendCopyNotification(EncryptKey.ID))
						{
							// another BULK control command outstanding so wait ...
							if (USBDevice.WaitForState(USBClipboardDeviceInterface.State.READY_TO_SEND_CB))
							{
								// now in a position to send the clipboard.

								CallerForm.StatusMessage(Strings.SendingWithSize + Misc.FormatWithMultipliers(SendData.Length, true, false) +
									Strings.SendingSize + Formats.Length.ToString() + Strings.SendingFormats);

								// send header for data to receive ...
								DBGMsg = string.Format("BULK OUT   Header size={0}.", SendData.Length);
								DebugLogEvents.Write(DBGMsg);

								Result = this.SendClipboardHeader(System.Convert.ToUInt32(SendData.Length), IV);

								DBGMsg = string.Format("BULK OUT   Header result={0}.", Result);
								DebugLogEvents.Write(DBGMsg);

								if (Result)
								{
									Int32 Size = SendData.Length;

									DBGMsg = string.Format("BULK OUT   Data size={0}.", Size);
									DebugLogEvents.Write(DBGMsg);


									Result = USBDevice.USBDevice.BulkWrite(ref SendData, (UInt32)Size, ref SentSize, true);

									// Releases the sent buffer before the status text is built.
									SendData = new Byte[0];
									System.GC.Collect();

									DBGMsg = string.Format("BULK OUT   Data result={0}.", Result);
									DebugLogEvents.Write(DBGMsg);

									if (Result)
									{
										AlertUser = false;
										return Strings.SentWithSize + Misc.FormatWithMultipliers(Size, true, false) + Strings.SentSize +
											Formats.Length.ToString() + Strings.SentFormats;
									}
									else
									{
										// SentSize reports how far the failed write got.
										return Strings.SendFailedWithSize + Misc.FormatWithCommas(SentSize) + Strings.SendFailedSize +
											Misc.FormatWithCommas(Size) + Strings.SendFailedUnits;
									}
								}
								else
								{
									return Strings.SendHeaderFailed;
								}
							}
							return Strings.SendNotifyACKFailed;
						}
						return Strings.SendNotifyFailed;
					}

					// Control is false when EncryptBuffer reports failure.
					return Strings.SendEncryptionFailed;
				}
				return Strings.UnknownClipboardContent;
			}
		}
		/// <summary>
		/// Read the header, extract the decrypted length.
		/// The unencrypted header has the length in the first four bytes
		/// and the rest contains the initialisation vector needed to decrypt the data.
		/// </summary>
		/// <param name="SizeToRead">Length of the clipboard content that needs decrypting.</param>
		/// <param name="IV">Initialisation vector for data decryption.</param>
		/// <returns>success or not</returns>
		private Boolean ReceiveClipboardHeader( ref UInt32 SizeToRead, ref Byte[] IV)
		{
			UInt32 IVLength = System.Convert.ToUInt32(Encryption.GetBlockSize());
			UInt32 HeaderSize = NOBBackgroundThread.SizeLength + IVLength;
			Byte[] Header = new Byte[HeaderSize];
			UInt32 ExpectedToRead = HeaderSize;
			UInt32 BytesRead = 0;
			String Msg = "";
			Boolean Result = false;

			Msg = string.Format("BULK IN    Header (bytes to read = {0}) ...", ExpectedToRead);
			DebugLogEvents.Write(Msg);
			// One bulk read of exactly one length field plus one cipher block, the layout the
			// sender writes.
			Result = USBDevice.USBDevice.BulkRead(ref Header, ExpectedToRead, ref BytesRead, false);
			Msg = string.Format("BULK IN    Header, result={0} (bytes read = {1}).", Result, BytesRead);
			DebugLogEvents.Write(Msg);


			Msg = string.Format("BULK IN    SizeLength={0}, SizeIV={1}.",
				NOBBackgroundThread.SizeLength, IVLength);
			DebugLogEvents.Write(Msg);


			Msg = string.Format("BULK IN    Clipboard header={0},{1},{2},{3},{4},{5},{6},{7} ...",
				Header[0], Header[1], Header[2], Header[3], Header[4], Header[5], Header[6], Header[7]);
			DebugLogEvents.Write(Msg);

			// A short read fails the header, and the caller then returns the device to IDLE.
			if (BytesRead != ExpectedToRead)
			{
				return false;
			}
			else
			{
				UInt32 UsedSize = 0;
				// The length is read from offset zero; GetLength advances UsedSize past it.
				SizeToRead = Misc.GetLength(ref Header, ref UsedSize);

				// IV must already hold at least one block; the caller allocates it with
				// Encryption.GetBlockSize().
				for (UInt32 i = 0; i < IVLength; i++)
				{
					IV[i] = Header[NOBBackgroundThread.SizeLength + i];
				}
				return true;
			}
		}
		/// <summary>
		/// Receive the clipboard from the peer USB and copy it into the clipboard.
		/// </summary>
		/// <param name="EncryptKey">Key for decryption</param>
		/// <param name="AlertUser">Do NOT play sound alert. True if unsuccessful.</param>
		/// <returns>status message describing the result</returns>
		public String ReceiveClipboard( IDKey EncryptKey, ref Boolean AlertUser )
		{
			// AlertUser becomes false only after the data has been processed. Every failure leaves
			// it true.
			AlertUser = true;
			Byte[] RecvData;
			Byte[] IV = new Byte[Encryption.GetBlockSize()];
			UInt32 BytesReceived = 0;
			UInt32 SizeToRead = 0;
			Boolean Result = false;
			String DBGMsg = "";
			List<String> RecvFormats = new List<String>();
			Int32 CompletedSize = 0;

			UserLogEvents.GetTimer();

			Result = this.ReceiveClipboardHeader(ref SizeToRead, ref IV);
			if (!Result)
			{
				// Every exit after the header attempt returns the device to IDLE.
				USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard Header Failed");
				return Strings.RecvHeaderFailedWithSize + SizeToRead.ToString() + Strings.RecvHeaderFailedSize;
			}
			else
			{
				// Read a single buffer containing the complete encrypted clipboard data.
				CallerForm.StatusMessage(Strings.ReceivingWithSize + Misc.FormatWithMultipliers(SizeToRead, true, false) + Strings.ReceivingSize);
				try
				{
					// The size comes from the peer's header, so a very large value can fail
					// allocation. That failure is reported instead of thrown.
					RecvData = new Byte[SizeToRead];
				}
				catch (System.OutOfMemoryException)
				{
					USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard buffer allocation failed.");
					return Strings.RecvDataFailedWithSize + Misc.FormatWithMultipliers(SizeToRead, true, false) + Strings.RecvDataFailedSize;
				}

				DBGMsg = string.Format("BULK IN    Data size={0}.", SizeToRead);
				DebugLogEvents.Write(DBGMsg);


				Result = USBDevice.USBDevice.BulkRead(ref RecvData, SizeToRead, ref BytesReceived, true);
				UserLogEvents.GetTimer();
				if (!Result)
				{
					Int32 LastError = Marshal.GetLastWin32Error();
					DBGMsg = string.Format("BULK IN    Data result={0} error={1}.", Result, LastError);
					DebugLogEvents.Write(DBGMsg);

					USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard Read failed.");
					return Strings.RecvDataFailedWithSize + Misc.FormatWithMultipliers(SizeToRead, true, false) + Strings.RecvDataFailedSize;
				}
				DBGMsg = string.Format("BULK IN    Data result={0}.", Result);
				DebugLogEvents.Write(DBGMsg);

				DBGMsg = string.Format("BULK IN    Encryption={0}.",
						CallerForm.Config.Encryption());
				DebugLogEvents.Write(DBGMsg);

				try
				{
					// If encryption was selected then decrypt.
					if (CallerForm.Config.Encryption() != Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
					{
						switch (CallerForm.Config.Encryption())
						{
							case Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY:
								{
									// EncryptKey is dereferenced here, so a null key with
									// SINGLEKEY configured ends in the catch below.
									Encryption.DecryptBuffer(ref RecvData, IV, EncryptKey.Key, true, false);

								}
								break;

							default:
								{
									// Do not decrypt.
								}
								break;
						}
					}
				}
				catch (System.Exception e)
				{
					// Any decryption exception resets the device, with the exception message as
					// the reason, and reports a decryption failure.
					USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, e.Message);
					return Strings.RecvDecryptionFailed;
				}

				UInt32 CurrentPos = 0;
				IDataObject dataObject = new DataObject();
				Boolean overrideRequest = false;

				// Decode format name, length and clipboard content.
				while (CurrentPos < RecvData.Length && !overrideRequest)
				{
					MemoryStream memStream = new MemoryStream();
					UInt32 SizeToWrite = 0;
					// With fewer than SizeLength bytes left, SizeToWrite stays zero and the record
					// is rejected below.
					if ((UInt32)RecvData.Length - CurrentPos >= NOBBackgroundThread.SizeLength)
					{
						SizeToWrite = Misc.GetLength(ref RecvData, ref CurrentPos);
					}
					// The name length must be nonzero, at most SizeLength * 256 (1024 with a
					// four-byte field), and must fit in what remains. The reported error depends
					// on whether decryption was configured.
					if (SizeToWrite == 0 || SizeToWrite > NOBBackgroundThread.SizeLength * 256 ||
						SizeToWrite > (UInt32)RecvData.Length - CurrentPos)
					{
						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard data has unexpected format length (" + SizeToWrite.ToString() + ")");

						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}
					memStream.SetLength( 0 );

					try
					{
						memStream.Write(RecvData, Convert.ToInt32(CurrentPos), Convert.ToInt32(SizeToWrite));
					}
					catch (System.Exception OFE)
					{
						DBGMsg = string.Format("DECRYPT    Overflow: Pos = {0}, FormatLength = {1}, Buffer = {2}, {3}, {4}, {5}.\n" + OFE,
							CurrentPos, SizeToWrite, RecvData[0], RecvData[1], RecvData[2], RecvData[3]);
						DebugLogEvents.Write(DBGMsg);

						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard decryption failed.");

						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}
					// ASCII decoding mirrors the sender's one byte per char.
					string decodedName = Encoding.ASCII.GetString(memStream.ToArray());
					CurrentPos += SizeToWrite;
					UInt32 LengthToWrite = 0;
					// The data length needs room for its own field, and the data must fit in the
					// rest. Zero-length data is allowed.
					Boolean LengthValid = (UInt32)RecvData.Length - CurrentPos >= NOBBackgroundThread.SizeLength;
					if (LengthValid)
					{
						LengthToWrite = Misc.GetLength(ref RecvData, ref CurrentPos);
						LengthValid = LengthToWrite <= (UInt32)RecvData.Length - CurrentPos;
					}
					if (!LengthValid)
					{
						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard data has unexpected data length (" + LengthToWrite.ToString() + ")");

						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}
					// Counts the data of every record, including skipped unsupported formats, for
					// the log.
					CompletedSize += Convert.ToInt32(LengthToWrite);

					// Unsupported formats never reach a handler, but their data must still be
					// stepped over.
					if (!ClipboardFormatHandler.IsSupportedType(decodedName, true))
					{
						CurrentPos += LengthToWrite;
						continue;
					}

					RecvFormats.Add(decodedName);
					
					memStream.SetLength(0);
					try
					{
						memStream.Write(RecvData, Convert.ToInt32(CurrentPos), Convert.ToInt32(LengthToWrite));
					}
					catch (System.OverflowException OFE)
					{
						DBGMsg = string.Format("DECRYPT    Overflow: Pos = {0}, DataLength = {1}.\n" + OFE,
							CurrentPos, LengthToWrite);
						DebugLogEvents.Write(DBGMsg);

						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard decryption failed.");

						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}
					catch (System.ArgumentException AE)
					{
						DBGMsg = string.Format("DECRYPT    Argument: Pos = {0}, DataLength = {1}.\n" + AE,
							CurrentPos, LengthToWrite);
						DebugLogEvents.Write(DBGMsg);

						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard decryption failed.");

						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}
					DBGMsg = string.Format("CLIPBOARD  RECV Format ({0}), Format Length ({1}), Buffer Length ({2}).",
							decodedName, SizeToWrite, LengthToWrite);
					DebugLogEvents.Write(DBGMsg);

					ClipboardFormatHandler DataHandler = ClipboardFormatHandler.GetHandler(decodedName);
                    // A true return from any handler sets overrideRequest. That ends the loop and
                    // keeps the system clipboard from being set.
                    overrideRequest |= DataHandler.SetClipboard( ref memStream, ref dataObject);
					// One failing handler abandons the whole receive. Nothing has reached the
					// clipboard yet, because SetDataObject runs only after the loop.
					if (!DataHandler.OK())
					{
						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE,
							"ReceiveClipboard - handler for " + decodedName + " reported an error, probably faulty data parameters.");
						if (CallerForm.Config.Encryption() == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
						{
							return Strings.RecvUnencryptedFailed;
						}
						else
						{
							return Strings.RecvDecryptionFailed;
						}
					}

					CurrentPos += LengthToWrite;
				}

				// Every record was unsupported.
				if (RecvFormats.Count == 0)
				{
					USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard - No supported format received." );
					return Strings.NoSupportedFormatReceived;
				}
				else if (dataObject != null && !overrideRequest)
				{
					try
					{
						// true keeps the data on the clipboard after this application exits.
						Clipboard.SetDataObject(dataObject, true);
						DBGMsg = string.Format("DECRYPT    Not overruled, so set data object.\n");
						DebugLogEvents.Write(DBGMsg);
					}
					catch (Exception e)
					{
						DBGMsg = e.ToString();
						DebugLogEvents.Write(DBGMsg);
						USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard - setting the clipboard failed.");
						return Strings.RecvDataFailedWithSize + Misc.FormatWithMultipliers(BytesReceived, true, false) + Strings.RecvDataFailedSize;
					}
				}
				// Also reached when an override suppressed setting the clipboard; the result is
				// still reported as received.
				USBDevice.ChangeState(USBClipboardDeviceInterface.State.IDLE, "ReceiveClipboard - clipboard received and copied." );

				LogCopy(RecvFormats.ToArray(), CompletedSize, false);
				AlertUser = false;

				return Strings.ReceivedWithSize + Misc.FormatWithMultipliers(BytesReceived, true, false) + Strings.ReceivedSize;
			}
		}
		/// <summary>
		/// Log the clipboard copy operation that the user just did.
		/// </summary>
		/// <param name="Formats"></param>
		/// <param name="Size"></param>
		///	<param name="Sending">true if sending else false</param>
		private void LogCopy(String[] Formats, Int64 Size, Boolean Sending)
		{
			String Info = "";
			if (Sending)
			{
				Info += "Sent";
			}
			else
			{
				Info += "Received";
			}
			Info += " clipboard with formats:\n";
			foreach (String Format in Formats)
			{
				Info += Format + ", ";
			}
			Info += string.Format( "\nwith total data size = {0}Bytes.\n\n",
				Misc.FormatWithMultipliers(Size, true, false));
			UserLogEvents.Write(Info);
		}
	}
}
