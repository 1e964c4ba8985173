/*
 * Stand-in for the native host's callbacks. A native host hands TWAINCtrl pointers to native
 * functions; these two are such functions, and forward to the managed callbacks they were given
 * (a delegate's own pointer would turn back into that delegate under Mono, which TWAINCtrl cannot
 * cast to its own delegate types). One close and one image callback at a time.
 */
typedef void (*CloseCallback)(void *callbackClass);
typedef void (*ImageCallback)(void *callbackClass, void *bitmap);

static CloseCallback closeTarget;
static ImageCallback imageTarget;

static void onClose(void *callbackClass)
{
    closeTarget(callbackClass);
}

static void onImage(void *callbackClass, void *bitmap)
{
    imageTarget(callbackClass, bitmap);
}

/* Forwards the host's close callback to target; returns the native function to hand on. */
CloseCallback HostCloseCallback(CloseCallback target)
{
    closeTarget = target;
    return onClose;
}

/* Forwards the host's image callback to target; returns the native function to hand on. */
ImageCallback HostImageCallback(ImageCallback target)
{
    imageTarget = target;
    return onImage;
}
