// Stand-in for FMOD (audio engine, low-level API): RESULT, VECTOR, ATTRIBUTES_3D. Nothing is heard.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR forward;
        public VECTOR up;
    }
}
