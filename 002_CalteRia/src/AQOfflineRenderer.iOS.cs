using AudioToolbox;
using Foundation;

using System;
using System.IO;


//NOTE: AQClose() should be called when done to release the queue, its buffers and the audio file.
internal class AQOfflineRenderer
{

    protected bool mLooping = false;		//loop the audio?
    protected bool mFlushed;		//invariant: queue has been told to flush

    // the audio file we're playing
    protected AudioFile mAudioFile;
    protected AudioStreamBasicDescription mInputFormat;
    protected int mAudioFilePacketCount;
    protected int mPrimingFrames, mRemainderFrames;

    protected OutputAudioQueue mQueue;

    // decoding state
    protected int mCurrentPacket;
    protected int mNumPacketsToRead;
    public static int NUM_PACKETS_TO_READ = 100; //number of packets to read when calling ReadPacketData in the read buffer callback method
    protected AudioTimeStamp mTimeStamp;
    protected AudioStreamPacketDescription[] mPacketDescs;

    // playback buffers
    protected int mInputBufferBytes;
    protected IntPtr mInputBufferPtr;
    protected AudioStreamBasicDescription mOutputFormat;
    protected int mOutputBufferBytes;  // size of each buffer
    protected IntPtr mOutputBufferPtr;
    protected byte[] mOutputSpillover; //we'll spread into this output. We can resize it if we need more space
    protected int mOutputSpilloverBytes = 0;
    protected int mOutputSpilloverOffset = 0;




    public AQOfflineRenderer()
    {

	}


    /// <summary>
    /// Stop the queue before freeing its buffers, then dispose the queue, then the file.
    /// </summary>
    public void AQClose()
    {

        if (mQueue != null)
        {
            mQueue.Stop(true);
            mQueue.FreeBuffer(mInputBufferPtr);
            mQueue.FreeBuffer(mOutputBufferPtr);
            mQueue.Dispose();
            mQueue = null;
        }


        if (mAudioFile != null)
        {
            mAudioFile.Dispose();
            mAudioFile = null;
        }



    }



    static void CheckAQStatus(AudioQueueStatus status, string error = "Unspecified AQ error")
    {
        if (status != AudioQueueStatus.Ok)
            throw new System.IO.IOException("AQ error: " + error + ": " + status.ToString());
    }






    unsafe void AQBufferCallback(object junk, BufferCompletedEventArgs inCompleteAQBuffer) //equivalent of HandleOutputBuffer
    {
        // After a flush, completions are ignored so nothing more is enqueued.
        if (mFlushed)
            return;

        AudioStreamPacketDescription[] packetDescriptions;

        //looping
        while (true)
        {
            // ReadPacketData overwrites these in and out counts, so they are reset on every pass.
            var io_numBytes = (int)mInputBufferBytes;
            var io_NumPackets = (int)mNumPacketsToRead;

            var AQBuffer = inCompleteAQBuffer.UnsafeBuffer; //this one has the data just played

            AudioFileError readPacketsResult;
			packetDescriptions = mAudioFile.ReadPacketData(
				false,
				mCurrentPacket,
				ref io_NumPackets,
				(*AQBuffer).AudioData,
				ref io_numBytes,
				out readPacketsResult,
				mPacketDescs);


			if (readPacketsResult != AudioFileError.Success)
            {
                throw new System.IO.IOException("[AQBufferCallback] ReadPacketData failed with error: " + readPacketsResult);
            }


			int nTrimFramesAtStart = 0;
			int nTrimFramesAtEnd = 0;

			// We have some number of priming/remainder frames that the audio file
			// descriptor told us about. The priming frames are trimmed from the
			// first buffer, the remainder frames from the last one.
			// PRIMING

			if (mCurrentPacket == 0)
				nTrimFramesAtStart = mPrimingFrames;

			mCurrentPacket += io_NumPackets;


			// Reached the end of the file if we've placed the final packet in
			// the buffer
			if (mCurrentPacket >= mAudioFilePacketCount)
				nTrimFramesAtEnd = mRemainderFrames;


			//Enqueue it again IFF there's data to enqueue
			if (io_NumPackets > 0)
			{
				//without this, the audio buffer has size 0, so it wouldn't hold any of the packets read
				(*AQBuffer).AudioDataByteSize = (uint)io_numBytes;
				var status = mQueue.EnqueueBuffer(inCompleteAQBuffer.IntPtrBuffer, io_numBytes,
					packetDescriptions, nTrimFramesAtStart, nTrimFramesAtEnd);
				CheckAQStatus(status, "EnqueueBuffer");
				return;
			}



			// Zero packets read means the end of the file. When looping, rewind and read again in
			// the same pass. Priming frames are then trimmed again, because mCurrentPacket is 0.
			if (!mLooping)
			{
				//we're done reading and not looping, flush the queue so it plays all buffered
				//buffers, and we may also catch a few more samples that may have dropped through the gaps

				if (!mFlushed)
				{
					CheckAQStatus(mQueue.Flush(), "Flush");
					mFlushed = true;
				}
				// Stop(false) lets the buffers already queued finish rendering.
				CheckAQStatus(mQueue.Stop(false), "Stop");

				return;

	        }
	        else
	        {
		        mCurrentPacket = 0;
	        }

		}
	}




		/// <summary>
		/// Opens the file, builds the queue with a 16-bit PCM offline render format, starts it and
		/// queues the first packets. Read depends on the state set here.
		/// </summary>
		public unsafe void DoAQOfflineRender(NSUrl musicUrl)
		{
            mFlushed = false;
            mCurrentPacket = 0;

            mAudioFile = AudioFile.OpenRead(musicUrl, AudioFileType.CAF);

			mInputFormat = mAudioFile.DataFormat.Value;

            //needed for sizing our buffer appropriately
            mAudioFilePacketCount = (int)mAudioFile.DataPacketCount;

            mPrimingFrames = mAudioFile.PacketTableInfo.Value.PrimingFrames;
            mRemainderFrames = mAudioFile.PacketTableInfo.Value.RemainderFrames;

            //use overload to use a specific thread for the playback callbacks
            mQueue = new OutputAudioQueue(mInputFormat, CoreFoundation.CFRunLoop.Current, (string)CoreFoundation.CFRunLoop.ModeCommon);

            mQueue.BufferCompleted += AQBufferCallback;



            // Half the packet count, capped at NUM_PACKETS_TO_READ. For example, 1000 packets
            // gives 100 per read and 60 packets gives 30.
            mNumPacketsToRead = Math.Min(mAudioFilePacketCount / 2, NUM_PACKETS_TO_READ);
            mInputBufferBytes = mNumPacketsToRead * mAudioFile.PacketSizeUpperBound; //just estimate at first


            // allocate packet descriptions
             mPacketDescs = new AudioStreamPacketDescription[mNumPacketsToRead];

// get magic cookie
mQueue.MagicCookie = mAudioFile.MagicCookie;

if (mAudioFile.ChannelLayout != null)
mQueue.ChannelLayout = mAudioFile.ChannelLayout;

//use for decoding
CheckAQStatus(mQueue.AllocateBuffer(mInputBufferBytes, out mInputBufferPtr), "AllocateBuffer (input read buffer)");


mOutputFormat = AudioStreamBasicDescription.CreateLinearPCM(mInputFormat.SampleRate, (uint)mInputFormat.ChannelsPerFrame, 16);
CheckAQStatus(mQueue.SetOfflineRenderFormat(mOutputFormat, mAudioFile.ChannelLayout), "SetOfflineRenderFormat");



// The capture buffer starts at the same byte size as the input buffer.
mOutputBufferBytes = mInputBufferBytes; //just resize it later if we need to
CheckAQStatus(mQueue.AllocateBuffer(mOutputBufferBytes, out mOutputBufferPtr), "AllocateBuffer (capture)");

mOutputSpillover = new byte[mOutputBufferBytes];


mTimeStamp = new AudioTimeStamp
{
    Flags = AudioTimeStamp.AtsFlags.SampleTimeValid,
    SampleTime = 0
};
CheckAQStatus(mQueue.Start(), "Start");


// A zero-frame render right after Start, before Read asks for any frames.
CheckAQStatus(mQueue.RenderOffline(mTimeStamp.SampleTime, (AudioQueueBuffer*) (mOutputBufferPtr), 0),
            "initial RenderOffline call");  //0 here means whole capture buffer


// Primes the queue by running the completion handler by hand on the input buffer, as if it had
// just played. This reads and enqueues the first packets.
AQBufferCallback(null, new BufferCompletedEventArgs(mInputBufferPtr));


	}



//NOTES:
//if read is given loop=false while already inside the wrapper, it will flush once the end of the file is reached.
public unsafe int Read(byte[] intoBuffer, int bufferPos, int readSize, bool loop)
{

	var origReadSize = readSize;


	// Affects the completion handler from now on. Turning it off makes the queue flush at the end
	// of the file.
	mLooping = loop;

	int sizeToDecodeThisInvocation;


	//First, empty whatever is in the current buffer 
	if (mOutputSpilloverBytes > 0)
	{
		// Serve held-back bytes first, so output stays in order.
		int canCopyNow = Math.Min(mOutputSpilloverBytes, readSize);

		fixed (byte* pOut = mOutputSpillover, pDest = intoBuffer)
		{
			Buffer.MemoryCopy(pOut + mOutputSpilloverOffset, pDest + bufferPos, readSize, canCopyNow);
		}

		bufferPos += canCopyNow;
		readSize -= canCopyNow;
		mOutputSpilloverBytes -= canCopyNow;
		mOutputSpilloverOffset += canCopyNow;
	}


	//else the spillover was NOT enough to fill the entire output buffer, proceed onward
	var nIterations = 0;
	while (readSize > 0)
	{

		if (mFlushed)
			break;
		
		
		// Ask for as many frames as the capture buffer holds. For example, 8000 bytes of 16-bit
		// stereo (4 bytes per frame) is 2000 frames.
		int out_NumberFrames = (int)mOutputBufferBytes / mOutputFormat.BytesPerFrame;

		AudioQueueBuffer* outputBufferPtrAq = (AudioQueueBuffer*)mOutputBufferPtr;


		var rowError = mQueue.RenderOffline(mTimeStamp.SampleTime, outputBufferPtrAq, out_NumberFrames);


		CheckAQStatus(rowError, "RenderOffline in DecodeIteration");

		// Despite the name, this is frames: bytes divided by bytes per frame. Advancing SampleTime
		// by it makes the next render continue where this one stopped.
		var numPacketsCalculated = (int)outputBufferPtrAq->AudioDataByteSize / mOutputFormat.BytesPerFrame;
		mTimeStamp.SampleTime += numPacketsCalculated;


		// Once flushed, a render that yields no frames means the queue has drained.
		if (mFlushed && numPacketsCalculated == 0)
			break;

		//We should copy it into our buffer
		var dataPtr = (byte*)((outputBufferPtrAq)->AudioData.ToPointer());
		var numBytesDecoded = (int)outputBufferPtrAq->AudioDataByteSize;



		//Copy in as large of a chunk as we can of this
		int canCopyNow = Math.Min(numBytesDecoded, readSize);

		nIterations++;
		fixed (byte* pDest = intoBuffer)
		{
			Buffer.MemoryCopy(dataPtr, pDest + bufferPos, readSize, canCopyNow);
		}


		// Decoded bytes that don't fit the caller's buffer are kept for the next Read, starting at
		// offset 0.
		if (outputBufferPtrAq->AudioDataByteSize > canCopyNow)
		{
			//we need to spill - resize the spillover buffer if we need, memcpy
			mOutputSpilloverBytes = (int)outputBufferPtrAq->AudioDataByteSize - canCopyNow;
			mOutputSpilloverOffset = 0;

			//potential resize if needed
			if (mOutputSpillover == null || mOutputSpillover.Length < mOutputSpilloverBytes)
			{
				// The spillover buffer only grows and is never shrunk.
				mOutputSpillover = new byte[mOutputSpilloverBytes];
			}

			fixed (byte* pOut = mOutputSpillover)
			{
				Buffer.MemoryCopy(dataPtr + canCopyNow, pOut, mOutputSpillover.Length, mOutputSpilloverBytes);
			}

		}


		//increase write buffer (bufferPos) by the amount we were able to push, and decrease the remaining size by the same amount
		bufferPos += canCopyNow;
		readSize -= canCopyNow;

	}


    // Bytes actually written. This is less than readSize once the queue is flushed and drained,
    // and 0 after that.
    sizeToDecodeThisInvocation = origReadSize - readSize;
	return sizeToDecodeThisInvocation;



}

}
