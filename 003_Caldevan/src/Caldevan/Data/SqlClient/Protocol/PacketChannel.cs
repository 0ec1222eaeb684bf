/*
 * Runs a two-step exchange over a pair of streams: it writes one request packet, reads one
 * length-prefixed response, and when ServerKey is not UnknownRole decrypts the response payload
 * with Blowfish into Output. The step field keeps the exchange's progress on the instance, and
 * Decrypt records the length it keeps in PaddingLength.
 */
using System;
using System.IO;

namespace Caldevan.Data.SqlClient.Protocol
{
  internal class PacketChannel
  {
    internal PacketChannel(Stream input, Stream output)
    {
      inputStream = input;
      outputStream = output;
    }

    public byte[] Decrypt(byte[] data)
    {
      // Any exception inside yields null, which Exchange turns into a PsqlException.
      try
      {
        // The 16-byte key is taken from keyMatrix backwards, from index 55 down to 40, each entry
        // cast to a byte.
        int length = 16;
        byte[] buffer = new byte[length];
        byte[] plainText = new byte[length + 8];
        int indexA = 0;
        int indexB = 55;
        for (; indexA < length; indexA++, indexB--)
        {
          buffer[indexA] = (byte)keyMatrix[indexB];
        }
        Blowfish blf = new Blowfish(buffer);
        blf.Decrypt(data, plainText, 0, 0, data.Length);
        // The last decrypted byte gives the pad count. Example with 16 input bytes: a last byte of
        // 5 keeps 11 bytes; a last byte of 10 gives 16 - 10 - 10 + 1 = -3, the array allocation
        // throws, and the method returns null.
        int i = Convert.ToInt32(plainText[data.Length - 1]);
        int j = data.Length - i;
        if (i > 8) PaddingLength = j - i + 1;
        else PaddingLength = j;
        byte[] result = new byte[PaddingLength];
        for (int k = 0; k < PaddingLength; k++) result[k] = plainText[k];
        return result;
      }
      catch { return null; }
    }

    public bool Exchange(byte[] first, byte[] second)
    {
      bool result = false;
      // step lives on the instance and is never reset, so once an exchange reaches step 3 later
      // calls skip the loop and return false.
      while (step != 3)
      {
        switch (step)
        {
          // 1: Send the request.
          case 1:
            ExecutePacket w004_1 = new ExecutePacket();
            w004_1.SetStatus(1);
            w004_1.SetRecordCount(initialRecordCount);
            // Every request field is fixed except ClientKey and ClientMode, which start as
            // RoleWrite and ScopeRemote.
            w004_1.SetColumnCount(28);
            w004_1.SetRowCount(1);
            w004_1.SetFirstField(1, 0);

            w004_1.SetFourthField(ClientKey);
            w004_1.SetFifthField(ClientMode);
            w004_1.SetPosition(3);

            // step advances before sending, so if the send throws, the next call goes straight to
            // waiting for a response.
            step = 2;
            SendPacket(new PacketList(w004_1));
            break;
          // 2: Process the response.
          case 2:
            PacketList w010 = ReceivePacket();
            ResponsePacket w011_recvSegment = w010.GetResponse(0);
            if (w011_recvSegment == null) throw PsqlException.a(PsqlFieldType.Bit0);
            Packet w011 = w011_recvSegment.ExtractPayload(this);
            // ServerKey starts as RoleWrite, so by default this branch runs, Output is filled and
            // the result is true.
            if (ServerKey != UnknownRole)
            {
              Output = Decrypt(w011.GetData());
              if (Output == null) throw PsqlException.a(PsqlFieldType.Bit0);
              result = true;
            }
            step = 3;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Sends the packet.
    /// </summary>
    /// <param name="packet">packet to be sent.</param>
    private void SendPacket(PacketList packet)
    {
      try
      {
        // Packets are written to the output stream in list order; no flush is made here.
        int nSegments = packet.Size();
        for (int i = 0; i < nSegments; i++)
        {
          Packet segment = packet.GetPacket(i);
          segment.WriteTo(outputStream);
        }
      }
      catch { throw; }
    }

    /// <summary>
    /// Receives a packet.
    /// Waits until entire packet is received.
    /// </summary>
    /// <returns>the packet returned by the server.</returns>
    private PacketList ReceivePacket()
    {
      try
      {
        NetworkBinaryReader working = new NetworkBinaryReader(inputStream);
        int iCurSize = 0;
        // the first four bytes are a 32-bit length
        int iEntirePacketSize = working.ReadInt32();
        // A negative length is rejected before any buffer is allocated.
        if (iEntirePacketSize < 0) throw new InvalidDataException();
        // the buffer grows only as data actually arrives
        byte[] chunk = new byte[Math.Min(iEntirePacketSize, 8192)];
        MemoryStream received = new MemoryStream();
        while (iCurSize < iEntirePacketSize)
        {
          int iRead = working.Read(chunk, 0, Math.Min(chunk.Length, iEntirePacketSize - iCurSize));
          if (iRead <= 0) throw new EndOfStreamException();
          received.Write(chunk, 0, iRead);
          iCurSize += iRead;
        }
        byte[] packet = received.ToArray();
        // The payload is always parsed as protocol type 3.
        return new PacketList(ExtractSegment(packet, 3));
      }
      catch { throw; }
    }

    /// <summary>
    /// Extract the correct segment based on the packet type.
    /// </summary>
    /// <param name="recvBuf">the buffer containing the received segment.</param>
    /// <param name="pktType">the packeting protocol type.</param>
    /// <returns>the segment extracted from the buffer.</returns>
    private Packet ExtractSegment(byte[] recvBuf, Int32 pktType)
    {
      byte[] recv = recvBuf;
      switch (pktType)
      {
        case 3:
          ResultHeaderPacket w013 = new ResultHeaderPacket(recv);
          w013.SetPosition(3);
          // A row count of 1 or 2 yields an ExecutePacket and 12 a DataPacket; any other count,
          // and any protocol type other than 3, yields null.
          switch (w013.GetRowCount())
          {
            case 1:
            case 2:
              return new ExecutePacket(recv);
            case 12:
              return new DataPacket(recv);
          }
          break;
        case 2:
          break;
      }
      return null;
    }
    private static int initialRecordCount = 0;
    public static int UnknownRole = 0;
    public static int RoleRead = 1;
    public static int RoleWrite = 2;
    public static int ScopeNone = 0;
    public static int ScopeLocal = 1;
    public static int ScopeRemote = 2;
    public static int ScopeShared = 3;
    public static int ScopeGlobal = 4;
    public int ClientKey = RoleWrite;
    public int ClientMode = ScopeRemote;
    private int step = 1;
    public int ServerKey = RoleWrite;
    public int ServerMode = ScopeRemote;

    public int PaddingLength;
    private Stream inputStream, outputStream;
    public byte[] Output;
    private int[] keyMatrix = new int[56]; // key material placeholder
  }
}
