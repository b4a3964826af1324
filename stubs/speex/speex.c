/* The speex shim that SpeexInterface.cs imports as "speex": narrowband Speex (8000 Hz, 160-sample
 * frames) over Debian's libspeex. Each encoded frame is stored as one length byte and the frame's
 * bytes, so the decoder can split what the encoder wrote. */
#include <speex/speex.h>

static void *encoder, *decoder;
static SpeexBits encode_bits, decode_bits;
static int frame_size = 160;

/* code: the game's codec id (18010); narrowband is the only codec here. */
void encoder_init_v(int quality, int code)
{
    (void)code;
    if (encoder) return;
    encoder = speex_encoder_init(&speex_nb_mode);
    speex_encoder_ctl(encoder, SPEEX_SET_QUALITY, &quality);
    speex_encoder_ctl(encoder, SPEEX_GET_FRAME_SIZE, &frame_size);
    speex_bits_init(&encode_bits);
}

void encoder_dispose(void)
{
    if (!encoder) return;
    speex_encoder_destroy(encoder);
    speex_bits_destroy(&encode_bits);
    encoder = 0;
}

/* Returns the bytes written to output: whole frames while they fit in outCount. */
int encoder_encode(const short *in, int inCount, unsigned char *output, int outCount)
{
    int written = 0;
    for (int pos = 0; encoder && pos < inCount; pos += frame_size)
    {
        spx_int16_t frame[640] = {0};
        for (int i = 0; i < frame_size && pos + i < inCount; i++) frame[i] = in[pos + i];
        speex_bits_reset(&encode_bits);
        speex_encode_int(encoder, frame, &encode_bits);
        int n = speex_bits_nbytes(&encode_bits);
        if (n > 255 || written + 1 + n > outCount) break;
        output[written] = (unsigned char)n;
        written += 1 + speex_bits_write(&encode_bits, (char *)output + written + 1, n);
    }
    return written;
}

void decoder_init(void)
{
    if (decoder) return;
    decoder = speex_decoder_init(&speex_nb_mode);
    speex_bits_init(&decode_bits);
}

void decoder_dispose(void)
{
    if (!decoder) return;
    speex_decoder_destroy(decoder);
    speex_bits_destroy(&decode_bits);
    decoder = 0;
}

/* Returns the samples written to out: frame_size for each whole frame in the input. */
int decoder_decode(unsigned char *in, int inCount, short *out)
{
    int samples = 0;
    for (int pos = 0; decoder && pos < inCount; )
    {
        int n = in[pos];
        if (pos + 1 + n > inCount) break;
        speex_bits_read_from(&decode_bits, (char *)in + pos + 1, n);
        if (speex_decode_int(decoder, &decode_bits, out + samples) != 0) break;
        samples += frame_size;
        pos += 1 + n;
    }
    return samples;
}
