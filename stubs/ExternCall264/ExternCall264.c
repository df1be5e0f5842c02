/* Stand-in for the camera tools' native ExternCall264.dll (a Windows DLL): LOGX2 appends one
 * "thread<TAB>text" line to LOGX.txt in the working folder. Built by CameraUpdate.csproj. */
#include <stdio.h>
#include <pthread.h>

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;

void LOGX2(int thread, const char *text)
{
    pthread_mutex_lock(&log_lock);
    FILE *f = fopen("LOGX.txt", "a");
    if (f != NULL)
    {
        fprintf(f, "%d\t%s\n", thread, text != NULL ? text : "");
        fclose(f);
    }
    pthread_mutex_unlock(&log_lock);
}
