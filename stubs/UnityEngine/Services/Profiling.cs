// Stand-in for UnityEngine.Profiling: there is no profiler here; samples are not recorded.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        public static void BeginSample(string name)
        {
        }

        public static void BeginSample(string name, Object targetObject)
        {
        }

        public static void EndSample()
        {
        }

        public static long GetTotalAllocatedMemoryLong()
        {
            return System.GC.GetTotalMemory(false);
        }

        public static long GetMonoUsedSizeLong()
        {
            return System.GC.GetTotalMemory(false);
        }
    }
}
