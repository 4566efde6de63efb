/* Stand-in for the Objective-C runtime library of the iOS host (/usr/lib/libobjc.dylib), built by
 * Stubs.csproj into libobjcstub.so; UIApplication.Main points the app's P/Invokes of libobjc here.
 * It exports the message sends that the Helpshift binding (003 ApiDefinition/Messaging.cs) calls.
 * No Objective-C class lives in this process, so no method runs: a message is answered with its
 * receiver (so -init gives back the object it was sent to, and void messages simply return), and a
 * message to nil returns nil, as in Objective-C. Extra arguments are not read. */
#include <stddef.h>

struct objc_super {
    void *receiver;
    void *super_class;
};

void *objc_msgSend(void *self, void *op)
{
    (void)op;
    return self;
}

void *objc_msgSendSuper(struct objc_super *super, void *op)
{
    (void)op;
    return super != NULL ? super->receiver : NULL;
}
