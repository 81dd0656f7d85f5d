// STAND-IN for the camera maker's native bindings library CameraSdkCppBindingsForCs and for the
// camera behind it, neither of which can be had here. It exports the CsC_* functions the C# library
// calls, with the signatures and struct layouts of its declarations, and plays the camera: attached
// cameras, properties, captures and stored images, notifications, subscriptions and transfers.
// Every answer is computed from its own state and from what it was given. No networking, no USB.
//
// Settings (environment variables, read when first needed):
//   GARTARO_STANDIN_CAMERAS      attached cameras, "connection:model:serial[@ipv4]" separated by ';'
//                                (connection USB, USB2, USB3 or TCPIP); default: one USB3 camera and
//                                one TCPIP camera at 127.0.0.1 (this machine).
//   GARTARO_STANDIN_HOST_FOLDER  folder where full images are saved on the host; default: the temp folder.

#include <algorithm>
#include <chrono>
#include <cmath>
#include <condition_variable>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <deque>
#include <fstream>
#include <iterator>
#include <map>
#include <memory>
#include <mutex>
#include <set>
#include <sstream>
#include <string>
#include <thread>
#include <tuple>
#include <vector>

typedef std::u16string u16;
static const uint32_t kConsistency = 0xAABBCCDD;

enum ErrorCode
{
	kSuccess = 0, kError = -1, kErrorSdkDataAlignmentFailure = -9, kErrorCameraNotOpen = -10,
	kErrorCameraNotFound = -11, kErrorCameraInvalidIpAddress = -15, kErrorPropertyNotFound = -20,
	kErrorPropertyWrongType = -23, kErrorPropertyOutOfRange = -38, kErrorPropertyValueNotInList = -39,
	kErrorPropertyIsDisabled = -200, kErrorPropertyIsReadOnly = -201, kErrorNotificationTimeOut = -41,
	kErrorNotificationDoesNotExist = -43, kErrorNotificationListenerNotRegistered = -45,
	kErrorNotificationImageBufferNotFound = -46, kErrorImageReceiverAborted = -62,
	kErrorCameraConnectionLimitReached = -90, kErrorFeaturePackKeyMismatch = -102,
	kErrorFileTransferUnsupportedFileId = -110, kErrorIncompatibleSubscriptionOptions = -130
};

enum PropertyType
{
	tBool = 1, tInt32 = 2, tUInt32 = 3, tInt64 = 4, tUInt64 = 5, tFloat64 = 6, tString = 7, tEnum = 8,
	tPoint = 9, tArea = 11, tAreaFloat = 12, tRect = 13, tColorRGB = 16, tColorARGB = 18, tRange = 19,
	tRangeFloat = 20, tTime = 21
};

enum ImageFormat { fNone = 0, fJPEG = 1, fRGB24 = 2, fAuto = 3, fIIQ = 4 };
enum BufferType { bPreview = 1, bTile = 2, bLiveView = 3, bIIQ = 4 };
enum ErrorFlags { eUnsupportedFormat = 1 << 2, eRequestFailed = 1 << 7 };
enum Category { cInvalid, cCamera, cSdk, cProperty, cTransfer, cImage };

//
// Structures as the C# library declares them (LayoutKind.Sequential, Pack = 8)
//
struct CsC_String
{
	void (*Set)(const char16_t*);
	char16_t* (*Get)();
	void* mStringHandle;
	uint32_t mConsistency;
};
struct CsC_StringFactory { void (*Create)(CsC_String*); uint32_t mConsistency; };
struct CsC_UIntList { void (*Clear)(); uint8_t (*Add)(uint32_t); uint32_t mConsistency; };
struct CsC_ValuePoint { int32_t x, y; };
struct CsC_ValueArea { uint32_t width, height; };
struct CsC_ValueAreaFloat { float width, height; };
struct CsC_ValueRect { CsC_ValuePoint pos; CsC_ValueArea size; };
struct CsC_ValueColorFloat { float alpha, red, green, blue; };
struct CsC_ValueRange { int32_t min, max; };
struct CsC_ValueRangeFloat { float min, max; };
struct CsC_PropertyValue
{
	int32_t mType;
	int64_t mInt;
	double mDouble;
	CsC_String mString;
	CsC_String mPresentationString;
	CsC_ValuePoint mPoint;
	CsC_ValueArea mArea;
	CsC_ValueAreaFloat mAreaFloat;
	CsC_ValueRect mRect;
	CsC_ValueColorFloat mColor;
	CsC_ValueRange mRange;
	CsC_ValueRangeFloat mRangeFloat;
	uint32_t mConsistency;
};
struct CsC_PropertyRange { uint8_t mHas; CsC_PropertyValue mMin, mMax; uint32_t mConsistency; };
struct CsC_PropertySpecification
{
	uint32_t mPropertyId;
	CsC_PropertyValue mValue;
	CsC_String mName, mGroup;
	uint8_t mReadOnly, mEnabled;
	int32_t mUserLevel;
	uint8_t mSelectOnly, mDisplayAsHex, mRefreshRequired;
	CsC_String mUnitString, mDescription;
	int32_t mDisplayIndex;
	CsC_PropertyValue mDefault;
	CsC_PropertyRange mRange;
	uint8_t (*AddValue)(CsC_PropertyValue*);
	void* mValueListHandle;
	uint32_t mConsistency;
};
struct CsC_CameraListElement
{
	int32_t mConnection;
	const char16_t* mName;
	const char16_t* mSerialNum;
	const char16_t* mIPv4;
	uint8_t mIsOpen;
	uint32_t mConsistency;
};
struct CsC_StoredImageHandle
{
	int32_t mHandleId, mCameraId;
	uint32_t mImageId, mDate;
	int32_t mDevice;
	CsC_String mFilename;
	uint32_t mConsistency;
};
template <class T> struct CsC_List
{
	void (*Clear)();
	uint8_t (*Add)(T*);
	uint32_t (*Size)();
	void* (*Get)(int);
	void (*Delete)();
	void* mListHandle;
	uint32_t mConsistency;
};
struct CsC_Subscription { int32_t mCameraId, mKind; uint32_t mConsistency; };
struct CsC_ImageBuffer
{
	uint32_t mDstWidth, mDstHeight, mSrcOffsetX, mSrcOffsetY, mSrcWidth, mSrcHeight;
	float mScaleFactor;
	const void* mData;
	uint64_t mDataSize;
	uint32_t mFileType, mBufferType, mConsistency;
};
struct CsC_PreviewBuffer { uint32_t mDataId, mImageId, mErrorFlags; CsC_ImageBuffer mBuffer; uint32_t mConsistency; };
struct CsC_LiveViewBuffer
{
	uint32_t mDataId;
	CsC_ImageBuffer mBuffer;
	uint32_t mCompressionQuality;
	uint8_t mIsCompressed;
	CsC_ValueRect mSourceCrop, mRequestedCrop;
	CsC_ValueArea mSourceFullImageSize;
	uint32_t mConsistency;
};
struct CsC_FullImageBuffer
{
	uint32_t mDataId;
	CsC_ImageBuffer mBuffer;
	CsC_String mFileName;
	uint32_t mTransferTimeTotalMs, mTransferTimePayloadMs, mConsistency;
};
struct CsC_CameraInfo { uint8_t mIsValid; int32_t mConnection; CsC_String mName, mSerial, mIpV4; uint32_t mConsistency; };
struct CsC_NotificationEventHandle
{
	int32_t mHandleId, mCameraId;
	uint32_t mPropertyId;
	const void* mEventHandle;
	uint32_t mImageId;
	int32_t mTransferProgress;
	uint8_t mHasImageFilename, mHasCamId, mIsCameraEvent, mIsSdkEvent, mIsPropertyEvent, mIsTransferEvent, mIsImageEvent;
	uint32_t mQueueMode, mConsistency;
};
struct CsC_ImageFileBasicInfo
{
	uint32_t dataId;
	float mAperture, mShutter, mFocusPointX, mFocusPointY, mFocalLength;
	int32_t mWhiteBalance, mCompression, mOrientation, mImageWidth, mImageHeight;
	uint32_t mIso, mRating, mTimeStamp, mImageSize;
	CsC_String mName;
	uint32_t mConsistency;
};

#define CHECK(p) if (!(p) || (p)->mConsistency != kConsistency) return kErrorSdkDataAlignmentFailure

static u16 W(const std::string& s) { return u16(s.begin(), s.end()); }
static std::string N(const u16& s)
{
	std::string r;
	for (char16_t c : s) r += c < 128 ? (char)c : '?';
	return r;
}
static std::string fmt(double d) { std::ostringstream o; o << d; return o.str(); }

/// Sets a string of the C# side, making it through the factory when it does not exist yet.
static void setString(CsC_String& s, const u16& text, CsC_StringFactory* factory = nullptr)
{
	if (!s.Set && factory) factory->Create(&s);
	if (s.Set) s.Set(text.c_str());
}
static u16 getString(const CsC_String& s)
{
	if (!s.Get) return u16();
	char16_t* text = s.Get();
	u16 r = text ? u16(text) : u16();
	free(text);
	return r;
}

//
// Event types
//
struct EventType { uint32_t id; const char16_t* name; uint32_t category; };
enum
{
	evInvalid, evImageTransferBegin, evImageTransferProgress, evImageReady, evDisconnected, evLiveViewStarted,
	evLiveViewStopped, evNewLiveViewImage, evPropertyAdded, evPropertyRemoved, evImageAdded, evImageRemoved,
	evImageEdited, evImageNewList, evPreviewReady, evTileReady, evBasicImageInfo, evFirmwareBegin,
	evFirmwareProgress, evFirmwareDone, evFirmwareError, evFileBegin, evFileProgress, evFileDone, evFileError,
	evSdkWakeUp, evSdkCameraFound, evSdkCameraRemoved, evSdkCameraOpened, evSdkCameraClosed, evValueChange,
	evSpecificationChange
};
static const EventType gEventTypes[] = {
	{0, u"Invalid", cInvalid}, {1, u"ImageTransferBegin", cTransfer}, {2, u"ImageTransferProgress", cTransfer},
	{3, u"CameraImageReady", cImage}, {4, u"CameraDisconnected", cCamera}, {5, u"CameraLiveViewStarted", cCamera},
	{6, u"CameraLiveViewStopped", cCamera}, {7, u"CameraNewLiveViewImage", cCamera}, {8, u"CameraPropertyAdded", cCamera},
	{9, u"CameraPropertyRemoved", cCamera}, {10, u"CameraImageAdded", cImage}, {11, u"CameraImageRemoved", cImage},
	{12, u"CameraImageEdited", cImage}, {13, u"CameraImageNewList", cImage}, {14, u"CameraPreviewReady", cImage},
	{15, u"CameraTileReady", cImage}, {16, u"CameraImageBasicImageInfo", cImage}, {17, u"FirmwareTransferBegin", cTransfer},
	{18, u"FirmwareTransferProgress", cTransfer}, {19, u"FirmwareTransferDone", cTransfer}, {20, u"FirmwareTransferError", cTransfer},
	{21, u"FileTransferBegin", cTransfer}, {22, u"FileTransferProgress", cTransfer}, {23, u"FileTransferDone", cTransfer},
	{24, u"FileTransferError", cTransfer}, {25, u"SdkWakeUp", cSdk}, {26, u"SdkCameraFound", cSdk},
	{27, u"SdkCameraRemoved", cSdk}, {28, u"SdkCameraOpened", cSdk}, {29, u"SdkCameraClosed", cSdk},
	{30, u"PropertyValueChange", cProperty}, {31, u"PropertySpecificationChange", cProperty}
};

//
// Image data handed out with events; each hand-out gets its own data id until released.
//
struct Frame
{
	std::vector<uint8_t> data;
	uint32_t imageId = 0, errors = 0, format = fRGB24, bufferType = 0;
	uint32_t dstW = 0, dstH = 0, srcX = 0, srcY = 0, srcW = 0, srcH = 0;
	float scale = 1;
	CsC_ValueRect crop{}; // live view
	CsC_ValueArea full{};
	std::string fileName; // full image
	uint32_t totalMs = 0, payloadMs = 0;
};
typedef std::shared_ptr<const Frame> FramePtr;

struct Image
{
	uint32_t id, time, iso, rating = 0;
	double shutter, aperture;
	int32_t whiteBalance;
	float focusX, focusY;
	std::string name;
	bool gone = false;
};
static const uint32_t kImageW = 600, kImageH = 400, kLiveW = 800, kLiveH = 600;

struct Event
{
	const EventType* type;
	int cam = 0;
	bool hasCam = false;
	int device = -1; // camera info
	uint32_t property = 0, image = 0;
	int progress = 0;
	bool hasFilename = false;
	std::string filename;
	std::shared_ptr<Image> basicInfo;
	FramePtr preview, tile, liveView, fullImage;
};
typedef std::shared_ptr<Event> EventPtr;

struct Listener
{
	std::set<const EventType*> types;
	std::set<std::pair<int, const EventType*>> cameraTypes;
	std::set<std::tuple<int, uint32_t, bool>> properties;
	bool catchAll = false, destroyed = false;
	std::deque<EventPtr> queue;
	std::condition_variable ready;
};

//
// Cameras and their properties
//
struct Value
{
	int type = 0;
	int64_t i = 0;
	double d = 0;
	u16 s;
	double v[4] = {0, 0, 0, 0};
	bool operator==(const Value& o) const { return type == o.type && i == o.i && d == o.d && s == o.s && std::equal(v, v + 4, o.v); }
};
struct Item { Value value; u16 label; };
struct Property
{
	uint32_t id;
	const char* name;
	const char* group;
	const char* unit;
	const char* description;
	int userLevel;
	bool readOnly;
	Value value, def;
	bool hasRange = false;
	Value min, max;
	std::vector<Item> list;
	bool enabled = true;
};
enum PropertyId
{
	pIso = 1, pShutter, pAperture, pExposureMode, pCameraName, pFirmwareVersion, pHostStorage, pMirrorLockup,
	pColorTemperature, pSelfTimer, pFocusPosition, pIntervalDelay, pFocusPoint, pPreviewSize, pGridSize, pCropMask,
	pDisplayTint, pOverlayColor, pBracketing, pFocusRange, pCameraClock
};
enum { kExposureAuto = 0, kExposureManual = 1 };

struct LiveViewState
{
	CsC_ValueRect crop{{0, 0}, {kLiveW, kLiveH}};
	uint32_t maxDimension = 400;
	float lightness = 1;
	bool hasWhitePoint = false;
	CsC_ValuePoint whitePoint{};
	unsigned generation = 0;
};
struct Device
{
	int connection;
	std::string model, serial, ip;
	int camId = 0; // 0 while closed
	std::vector<Property> properties;
	std::vector<std::shared_ptr<Image>> images;
	uint32_t nextImage = 1, lastTime = 0;
	uint64_t savedBytes = 0;
	std::vector<std::string> log;
	std::vector<uint8_t> customFile, firmware;
	bool subscribed[3] = {false, false, false};
	uint32_t format[3] = {fRGB24, fRGB24, fRGB24};
	LiveViewState live;
};
enum { kPreviews, kLiveView, kFullImages };

struct State
{
	std::mutex mutex;
	std::vector<Device> devices;
	std::string hostFolder;
	int nextCamera = 1, nextEvent = 1, nextHandle = 1;
	uint32_t nextListener = 1, nextData = 1;
	std::map<uint32_t, std::shared_ptr<Listener>> listeners;
	std::map<int, EventPtr> events;
	std::map<uint32_t, FramePtr> data;
	std::map<int, std::pair<int, uint32_t>> handles; // handle id -> camera id, image id
};

static Value num(int type, int64_t i) { Value v; v.type = type; v.i = i; return v; }
static Value real(double d) { Value v; v.type = tFloat64; v.d = d; return v; }
static Value text(const char* s) { Value v; v.type = tString; v.s = W(s); return v; }
static Value vec(int type, double a, double b, double c = 0, double d = 0) { Value v; v.type = type; v.v[0] = a; v.v[1] = b; v.v[2] = c; v.v[3] = d; return v; }

static std::vector<Property> makeProperties(const std::string& model)
{
	auto prop = [](uint32_t id, const char* name, const char* group, const char* unit, const char* description, int level, bool readOnly, Value def) {
		Property p{id, name, group, unit, description, level, readOnly, def, def, false, {}, {}, {}, true};
		return p;
	};
	auto range = [](Property p, Value min, Value max) { p.hasRange = true; p.min = min; p.max = max; return p; };
	Property iso = prop(pIso, "ISO", "Exposure", "", "Sensor sensitivity", 5, false, num(tEnum, 100));
	for (int v : {100, 200, 400, 800, 1600, 3200}) iso.list.push_back({num(tEnum, v), W("ISO " + std::to_string(v))});
	Property mode = prop(pExposureMode, "Exposure Mode", "Exposure", "", "Manual enables the shutter property", 5, false, num(tEnum, kExposureManual));
	mode.list = {{num(tEnum, kExposureAuto), u"Auto"}, {num(tEnum, kExposureManual), u"Manual"}};
	return {
		iso,
		range(prop(pShutter, "Shutter", "Exposure", "s", "Exposure time", 5, false, real(1.0 / 125)), real(1.0 / 8000), real(60)),
		range(prop(pAperture, "Aperture", "Exposure", "f", "Lens aperture", 5, false, real(8)), real(2.8), real(32)),
		mode,
		prop(pCameraName, "Camera Name", "System", "", "Name shown on the camera", 5, false, text(model.c_str())),
		prop(pFirmwareVersion, "Firmware Version", "System", "", "Version of the camera firmware", 5, true, text("1.0.0")),
		prop(pHostStorage, "Host Storage Capacity", "Storage", "MB", "Capacity of the host storage", 11, true, num(tUInt32, 1024)),
		prop(pMirrorLockup, "Mirror Lockup", "Capture", "", "Lock the mirror up before exposure", 10, false, num(tBool, 0)),
		range(prop(pColorTemperature, "Color Temperature", "Color", "K", "White balance color temperature", 5, false, num(tInt32, 5500)), num(tInt32, 2000), num(tInt32, 10000)),
		range(prop(pSelfTimer, "Self Timer", "Capture", "s", "Delay before capture", 5, false, num(tUInt32, 0)), num(tUInt32, 0), num(tUInt32, 30)),
		range(prop(pFocusPosition, "Focus Position", "Lens", "steps", "Position of the focus motor", 10, false, num(tInt64, 0)), num(tInt64, -100000), num(tInt64, 100000)),
		prop(pIntervalDelay, "Interval Delay", "Capture", "us", "Delay between interval captures", 20, false, num(tUInt64, 1000000)),
		prop(pFocusPoint, "Focus Point", "Lens", "px", "Focus point in the image", 5, false, vec(tPoint, kImageW / 2, kImageH / 2)),
		prop(pPreviewSize, "Preview Size", "Image", "px", "Largest size of a preview", 10, false, vec(tArea, 320, 240)),
		prop(pGridSize, "Grid Size", "Display", "mm", "Size of the overlay grid cells", 10, false, vec(tAreaFloat, 2.5, 2.5)),
		prop(pCropMask, "Crop Mask", "Display", "px", "Crop shown on the display", 10, false, vec(tRect, 0, 0, kImageW, kImageH)),
		prop(pDisplayTint, "Display Tint", "Display", "", "Tint of the display", 10, false, vec(tColorRGB, 1, 1, 1, 1)),
		prop(pOverlayColor, "Overlay Color", "Display", "", "Color of the overlays", 10, false, vec(tColorARGB, 0.5, 1, 0, 0)),
		prop(pBracketing, "Bracketing Range", "Capture", "EV/3", "Exposure bracketing", 10, false, vec(tRange, -3, 3)),
		prop(pFocusRange, "Focus Range", "Lens", "m", "Range the autofocus searches", 10, false, vec(tRangeFloat, 0.5f, 10)),
		prop(pCameraClock, "Camera Clock", "System", "s", "Time of the camera clock", 5, false, num(tTime, 0)),
	};
}

static int connectionOf(const std::string& name)
{
	const char* names[] = {"", "USB", "USB2", "USB3", "TCPIP"};
	for (int i = 1; i < 5; i++)
		if (name == names[i]) return i;
	return 0;
}

static State& S()
{
	static State* state = [] {
		State* st = new State(); // never destroyed: live view threads may run until the process ends
		const char* env = getenv("GARTARO_STANDIN_CAMERAS");
		std::string cameras = env && *env ? env : "USB3:IQ4 150MP:GT100001;TCPIP:IQ4 100MP:GT100002@127.0.0.1";
		std::stringstream list(cameras);
		std::string entry;
		while (std::getline(list, entry, ';'))
		{
			Device d;
			size_t c1 = entry.find(':'), c2 = entry.find(':', c1 + 1), at = entry.find('@');
			if (c1 == std::string::npos || c2 == std::string::npos) continue;
			d.connection = connectionOf(entry.substr(0, c1));
			d.model = entry.substr(c1 + 1, c2 - c1 - 1);
			d.serial = entry.substr(c2 + 1, at == std::string::npos ? std::string::npos : at - c2 - 1);
			d.ip = at == std::string::npos ? "" : entry.substr(at + 1);
			d.properties = makeProperties(d.model);
			st->devices.push_back(d);
		}
		const char* folder = getenv("GARTARO_STANDIN_HOST_FOLDER");
		const char* tmp = getenv("TMPDIR");
		st->hostFolder = folder && *folder ? folder : tmp && *tmp ? tmp : "/tmp";
		return st;
	}();
	return *state;
}
typedef std::unique_lock<std::mutex> Lock;

static Device* camera(int camId)
{
	for (Device& d : S().devices)
		if (camId != 0 && d.camId == camId) return &d;
	return nullptr;
}
static Property* property(Device& d, uint32_t id)
{
	for (Property& p : d.properties)
		if (p.id == id) return &p;
	return nullptr;
}
static std::shared_ptr<Image> image(Device& d, uint32_t id)
{
	for (auto& im : d.images)
		if (im->id == id && !im->gone) return im;
	return nullptr;
}

//
// Notifications
//
static bool wants(const Listener& l, const Event& e)
{
	if (l.catchAll || l.types.count(e.type)) return true;
	if (e.hasCam && l.cameraTypes.count({e.cam, e.type})) return true;
	bool isSpecification = e.type == &gEventTypes[evSpecificationChange];
	return (isSpecification || e.type == &gEventTypes[evValueChange]) && l.properties.count(std::make_tuple(e.cam, e.property, isSpecification));
}
static void post(const EventPtr& e)
{
	for (auto& l : S().listeners)
		if (wants(*l.second, *e))
		{
			l.second->queue.push_back(e);
			l.second->ready.notify_all();
		}
}
static EventPtr event(int type, Device* d = nullptr)
{
	EventPtr e = std::make_shared<Event>();
	e->type = &gEventTypes[type];
	if (d)
	{
		e->cam = d->camId;
		e->hasCam = true;
	}
	return e;
}

//
// Pixels
//
static double exposureGain(const Image& im)
{
	double exposure = (im.iso / 100.0) * (im.shutter * 125) / ((im.aperture / 8) * (im.aperture / 8));
	return 2 * exposure / (1 + exposure);
}
static void imagePixel(const Image& im, uint32_t x, uint32_t y, uint8_t* rgb)
{
	double gain = exposureGain(im);
	double base[3] = {(double)((x * 255 / kImageW + im.id * 53) % 256), (double)((y * 255 / kImageH + im.id * 97) % 256),
		(double)(((x + y) * 255 / (kImageW + kImageH) + im.id * 31) % 256)};
	for (int c = 0; c < 3; c++) rgb[c] = (uint8_t)std::min(255.0, base[c] * gain);
}
/// Samples the source rectangle of an image into a frame of the given size.
static void sample(const Image& im, Frame& f)
{
	f.data.resize((size_t)f.dstW * f.dstH * 3);
	for (uint32_t y = 0; y < f.dstH; y++)
		for (uint32_t x = 0; x < f.dstW; x++)
			imagePixel(im, f.srcX + (uint32_t)((uint64_t)x * f.srcW / f.dstW), f.srcY + (uint32_t)((uint64_t)y * f.srcH / f.dstH), &f.data[((size_t)y * f.dstW + x) * 3]);
}
static bool producible(uint32_t format) { return format == fRGB24 || format == fAuto; }

static FramePtr makePreview(Device& d, const Image& im, uint32_t format)
{
	auto f = std::make_shared<Frame>();
	f->imageId = im.id;
	f->bufferType = bPreview;
	f->format = format;
	if (!producible(format))
	{
		f->errors = eUnsupportedFormat;
		return f;
	}
	f->format = fRGB24;
	const Value& size = property(d, pPreviewSize)->value;
	double scale = std::min(1.0, std::min(size.v[0] / kImageW, size.v[1] / kImageH));
	f->srcW = kImageW;
	f->srcH = kImageH;
	f->dstW = std::max(1u, (uint32_t)std::lround(kImageW * scale));
	f->dstH = std::max(1u, (uint32_t)std::lround(kImageH * scale));
	f->scale = (float)scale;
	sample(im, *f);
	return f;
}

static FramePtr makeTile(const Image& im, uint32_t x, uint32_t y, uint32_t w, uint32_t h, float scale, uint32_t format)
{
	auto f = std::make_shared<Frame>();
	f->imageId = im.id;
	f->bufferType = bTile;
	f->format = format;
	f->srcX = x;
	f->srcY = y;
	f->srcW = w;
	f->srcH = h;
	f->scale = scale;
	if (!producible(format))
		f->errors = eUnsupportedFormat;
	else if (w == 0 || h == 0 || (uint64_t)x + w > kImageW || (uint64_t)y + h > kImageH || !(scale > 0) || scale > 1)
		f->errors = eRequestFailed;
	else
	{
		f->format = fRGB24;
		f->dstW = std::max(1u, (uint32_t)std::lround(w * scale));
		f->dstH = std::max(1u, (uint32_t)std::lround(h * scale));
		sample(im, *f);
	}
	return f;
}

static std::string header() { return "P6\n" + std::to_string(kImageW) + " " + std::to_string(kImageH) + "\n255\n"; }
static uint32_t fileSize() { return (uint32_t)(header().size() + kImageW * kImageH * 3); }

/// Saves the full image as a binary PPM file in the host folder, within the host storage capacity.
static FramePtr saveFullImage(Device& d, const Image& im)
{
	uint64_t capacity = (uint64_t)property(d, pHostStorage)->value.i * 1024 * 1024;
	if (d.savedBytes + fileSize() > capacity) return nullptr;
	auto start = std::chrono::steady_clock::now();
	auto f = std::make_shared<Frame>();
	f->imageId = im.id;
	f->bufferType = bIIQ;
	f->srcW = f->dstW = kImageW;
	f->srcH = f->dstH = kImageH;
	sample(im, *f);
	std::string head = header();
	f->data.insert(f->data.begin(), head.begin(), head.end());
	auto payload = std::chrono::steady_clock::now();
	f->fileName = S().hostFolder + "/" + d.serial + "_" + im.name;
	std::ofstream out(f->fileName, std::ios::binary);
	out.write((const char*)f->data.data(), f->data.size());
	if (!out) return nullptr;
	out.close();
	auto end = std::chrono::steady_clock::now();
	f->totalMs = (uint32_t)std::chrono::duration_cast<std::chrono::milliseconds>(end - start).count();
	f->payloadMs = (uint32_t)std::chrono::duration_cast<std::chrono::milliseconds>(end - payload).count();
	d.savedBytes += f->data.size();
	d.log.push_back("Saved " + im.name + " on the host as " + f->fileName);
	return f;
}

static EventPtr imageReady(Device& d, const Image& im)
{
	EventPtr e = event(evImageReady, &d);
	e->image = im.id;
	return e;
}
static EventPtr fullImageReady(Device& d, const Image& im)
{
	FramePtr full = saveFullImage(d, im);
	if (!full) return nullptr;
	EventPtr e = imageReady(d, im);
	e->fullImage = full;
	e->hasFilename = true;
	e->filename = full->fileName;
	return e;
}

//
// Live view: frames of a moving scene while subscribed
//
static void scenePixel(unsigned t, uint32_t x, uint32_t y, double* rgb)
{
	rgb[0] = (x + 4 * t) % 256;
	rgb[1] = (y * 255 / kLiveH + t) % 256;
	rgb[2] = 255 - (x + y) * 255 / (kLiveW + kLiveH);
}
static FramePtr liveFrame(const LiveViewState& lv, unsigned t, uint32_t format)
{
	auto f = std::make_shared<Frame>();
	f->bufferType = bLiveView;
	f->format = format;
	f->crop = lv.crop;
	f->full = {kLiveW, kLiveH};
	f->srcX = lv.crop.pos.x;
	f->srcY = lv.crop.pos.y;
	f->srcW = lv.crop.size.width;
	f->srcH = lv.crop.size.height;
	double scale = std::min(1.0, (double)lv.maxDimension / std::max(f->srcW, f->srcH));
	f->scale = (float)scale;
	f->dstW = std::max(1u, (uint32_t)std::lround(f->srcW * scale));
	f->dstH = std::max(1u, (uint32_t)std::lround(f->srcH * scale));
	double gain[3] = {1, 1, 1};
	if (lv.hasWhitePoint)
	{
		double ref[3];
		scenePixel(t, lv.whitePoint.x, lv.whitePoint.y, ref);
		double gray = (ref[0] + ref[1] + ref[2]) / 3;
		for (int c = 0; c < 3; c++) gain[c] = gray / std::max(1.0, ref[c]);
	}
	f->data.resize((size_t)f->dstW * f->dstH * 3);
	for (uint32_t y = 0; y < f->dstH; y++)
		for (uint32_t x = 0; x < f->dstW; x++)
		{
			double rgb[3];
			scenePixel(t, f->srcX + (uint32_t)((uint64_t)x * f->srcW / f->dstW), f->srcY + (uint32_t)((uint64_t)y * f->srcH / f->dstH), rgb);
			for (int c = 0; c < 3; c++) f->data[((size_t)y * f->dstW + x) * 3 + c] = (uint8_t)std::min(255.0, rgb[c] * gain[c] * lv.lightness);
		}
	return f;
}
static void startLiveView(Device& d)
{
	unsigned generation = ++d.live.generation;
	Device* dev = &d;
	std::thread([dev, generation] {
		for (unsigned t = 0;; t++)
		{
			std::this_thread::sleep_for(std::chrono::milliseconds(40));
			Lock lock(S().mutex);
			if (!dev->subscribed[kLiveView] || dev->live.generation != generation) return;
			EventPtr e = event(evNewLiveViewImage, dev);
			e->liveView = liveFrame(dev->live, t, dev->format[kLiveView]);
			post(e);
		}
	}).detach();
}
static void stopLiveView(Device& d)
{
	d.subscribed[kLiveView] = false;
	d.live.generation++;
	post(event(evLiveViewStopped, &d));
}

//
// Property values
//
static void toNative(const Property& p, const Value& v, CsC_PropertyValue& o, CsC_StringFactory* factory)
{
	o.mConsistency = kConsistency;
	o.mType = v.type;
	o.mInt = v.i;
	o.mDouble = v.d;
	o.mPoint = {(int32_t)v.v[0], (int32_t)v.v[1]};
	o.mArea = {(uint32_t)v.v[0], (uint32_t)v.v[1]};
	o.mAreaFloat = {(float)v.v[0], (float)v.v[1]};
	o.mRect = {{(int32_t)v.v[0], (int32_t)v.v[1]}, {(uint32_t)v.v[2], (uint32_t)v.v[3]}};
	o.mColor = {(float)v.v[0], (float)v.v[1], (float)v.v[2], (float)v.v[3]};
	o.mRange = {(int32_t)v.v[0], (int32_t)v.v[1]};
	o.mRangeFloat = {(float)v.v[0], (float)v.v[1]};
	u16 presentation;
	for (const Item& item : p.list)
		if (item.value == v) presentation = item.label;
	if (presentation.empty())
	{
		std::string s;
		switch (v.type)
		{
		case tFloat64: s = fmt(v.d); break;
		case tString: presentation = v.s; break;
		case tPoint: case tRange: case tRangeFloat: case tAreaFloat: case tArea: s = fmt(v.v[0]) + ", " + fmt(v.v[1]); break;
		case tRect: case tColorRGB: case tColorARGB: s = fmt(v.v[0]) + ", " + fmt(v.v[1]) + ", " + fmt(v.v[2]) + ", " + fmt(v.v[3]); break;
		case tUInt64: s = std::to_string((uint64_t)v.i); break;
		default: s = std::to_string(v.i); break;
		}
		if (v.type != tString) presentation = W(s);
	}
	if (v.type == tString) setString(o.mString, v.s, factory);
	setString(o.mPresentationString, presentation, factory);
}
static Value fromNative(const CsC_PropertyValue& o)
{
	Value v;
	v.type = o.mType;
	switch (o.mType)
	{
	case tFloat64: v.d = o.mDouble; break;
	case tString: v.s = getString(o.mString); break;
	case tPoint: v = vec(o.mType, o.mPoint.x, o.mPoint.y); break;
	case tArea: v = vec(o.mType, o.mArea.width, o.mArea.height); break;
	case tAreaFloat: v = vec(o.mType, o.mAreaFloat.width, o.mAreaFloat.height); break;
	case tRect: v = vec(o.mType, o.mRect.pos.x, o.mRect.pos.y, o.mRect.size.width, o.mRect.size.height); break;
	case tColorRGB: case tColorARGB: v = vec(o.mType, o.mColor.alpha, o.mColor.red, o.mColor.green, o.mColor.blue); break;
	case tRange: v = vec(o.mType, o.mRange.min, o.mRange.max); break;
	case tRangeFloat: v = vec(o.mType, o.mRangeFloat.min, o.mRangeFloat.max); break;
	default: v.i = o.mInt; break;
	}
	return v;
}
static bool outOfRange(const Property& p, const Value& v)
{
	if (!p.hasRange) return false;
	if (v.type == tFloat64) return v.d < p.min.d || v.d > p.max.d;
	if (v.type == tUInt32 || v.type == tUInt64) return (uint64_t)v.i < (uint64_t)p.min.i || (uint64_t)v.i > (uint64_t)p.max.i;
	return v.i < p.min.i || v.i > p.max.i;
}

static void changeValue(Device& d, Property& p, const Value& v)
{
	if (p.value == v) return;
	p.value = v;
	EventPtr e = event(evValueChange, &d);
	e->property = p.id;
	post(e);
	if (p.id == pExposureMode)
	{
		Property& shutter = *property(d, pShutter);
		bool enabled = v.i == kExposureManual;
		if (shutter.enabled != enabled)
		{
			shutter.enabled = enabled;
			EventPtr s = event(evSpecificationChange, &d);
			s->property = pShutter;
			post(s);
		}
	}
}

//
// Exports
//
#define EXPORT extern "C" __attribute__((visibility("default")))
#define CAMERA(id) Lock lock(S().mutex); Device* d = camera(id); if (!d) return kErrorCameraNotOpen

static int openDevice(Device& d, int* cameraId)
{
	if (d.camId) return kErrorCameraConnectionLimitReached;
	d.camId = S().nextCamera++;
	*cameraId = d.camId;
	d.log.push_back("Opened over " + std::string(d.ip.empty() ? "USB" : "TCPIP"));
	EventPtr e = event(evSdkCameraOpened, &d);
	e->device = (int)(&d - S().devices.data());
	post(e);
	return kSuccess;
}

EXPORT int CsC_Camera_OpenUsb(int* cameraId, const char* serialNumber, const char* /*password*/)
{
	Lock lock(S().mutex);
	for (Device& d : S().devices)
		if (d.connection >= 1 && d.connection <= 3 && (!serialNumber || !*serialNumber || d.serial == serialNumber))
			return openDevice(d, cameraId);
	return kErrorCameraNotFound;
}

static bool isIpv4(const std::string& s)
{
	unsigned a, b, c, e;
	char rest;
	return sscanf(s.c_str(), "%u.%u.%u.%u%c", &a, &b, &c, &e, &rest) == 4 && a < 256 && b < 256 && c < 256 && e < 256;
}

EXPORT int CsC_Camera_OpenIp(int* cameraId, const char* ipAddress, const char* /*password*/, int /*timeoutSecs*/)
{
	std::string address = ipAddress ? ipAddress : "";
	std::string name = address.size() > 6 && address.compare(address.size() - 6, 6, ".local") == 0 ? address.substr(0, address.size() - 6) : "";
	if (!isIpv4(address) && name.empty()) return kErrorCameraInvalidIpAddress;
	Lock lock(S().mutex);
	for (Device& d : S().devices)
		if (d.connection == 4 && (d.ip == address || d.serial == name))
			return openDevice(d, cameraId);
	return kErrorCameraNotFound;
}

EXPORT int CsC_Camera_Close(int cameraId)
{
	CAMERA(cameraId);
	if (d->subscribed[kLiveView]) stopLiveView(*d);
	std::fill(d->subscribed, d->subscribed + 3, false);
	d->log.push_back("Closed");
	EventPtr e = event(evSdkCameraClosed, d);
	e->device = (int)(d - S().devices.data());
	post(e);
	d->camId = 0;
	return kSuccess;
}

EXPORT int CsC_Camera_IsOpen(int cameraId, uint8_t* isOpen)
{
	Lock lock(S().mutex);
	*isOpen = camera(cameraId) ? 1 : 0;
	return kSuccess;
}

EXPORT int CsC_Camera_ConnectionType(int cameraId, int* connectionType)
{
	CAMERA(cameraId);
	*connectionType = d->connection;
	return kSuccess;
}

EXPORT int CsC_Camera_ListAvailable(CsC_List<CsC_CameraListElement>* list)
{
	CHECK(list);
	Lock lock(S().mutex);
	list->Clear();
	for (Device& d : S().devices)
	{
		u16 name = W(d.model), serial = W(d.serial), ip = W(d.ip);
		CsC_CameraListElement e{d.connection, name.c_str(), serial.c_str(), ip.c_str(), (uint8_t)(d.camId ? 1 : 0), kConsistency};
		list->Add(&e);
	}
	return kSuccess;
}

EXPORT int CsC_Camera_AllPropertyIds(int cameraId, CsC_UIntList* list)
{
	CHECK(list);
	CAMERA(cameraId);
	list->Clear();
	for (Property& p : d->properties) list->Add(p.id);
	return kSuccess;
}

EXPORT int CsC_Camera_Property(int cameraId, uint32_t propertyId, CsC_PropertyValue* value)
{
	CHECK(value);
	CAMERA(cameraId);
	Property* p = property(*d, propertyId);
	if (!p) return kErrorPropertyNotFound;
	toNative(*p, p->value, *value, nullptr);
	return kSuccess;
}

EXPORT int CsC_Camera_SetProperty(int cameraId, uint32_t propertyId, const CsC_PropertyValue* value)
{
	CHECK(value);
	CAMERA(cameraId);
	Property* p = property(*d, propertyId);
	if (!p) return kErrorPropertyNotFound;
	if (p->readOnly) return kErrorPropertyIsReadOnly;
	if (!p->enabled) return kErrorPropertyIsDisabled;
	if (value->mType != p->value.type) return kErrorPropertyWrongType;
	Value v = fromNative(*value);
	if (outOfRange(*p, v)) return kErrorPropertyOutOfRange;
	if (!p->list.empty() && std::none_of(p->list.begin(), p->list.end(), [&](const Item& item) { return item.value == v; }))
		return kErrorPropertyValueNotInList;
	d->log.push_back(std::string("Set ") + p->name);
	changeValue(*d, *p, v);
	return kSuccess;
}

EXPORT int CsC_Camera_PropertySpec(int cameraId, uint32_t propertyId, CsC_PropertySpecification* spec, CsC_StringFactory* factory)
{
	CHECK(spec);
	CHECK(factory);
	CAMERA(cameraId);
	Property* p = property(*d, propertyId);
	if (!p) return kErrorPropertyNotFound;
	spec->mPropertyId = p->id;
	toNative(*p, p->value, spec->mValue, factory);
	setString(spec->mName, W(p->name), factory);
	setString(spec->mGroup, W(p->group), factory);
	setString(spec->mUnitString, W(p->unit), factory);
	setString(spec->mDescription, W(p->description), factory);
	spec->mReadOnly = p->readOnly;
	spec->mEnabled = p->enabled;
	spec->mUserLevel = p->userLevel;
	spec->mSelectOnly = !p->list.empty();
	spec->mDisplayAsHex = 0;
	spec->mRefreshRequired = p->id == pExposureMode;
	spec->mDisplayIndex = (int32_t)(p - d->properties.data());
	toNative(*p, p->def, spec->mDefault, factory);
	spec->mRange.mConsistency = kConsistency;
	spec->mRange.mHas = p->hasRange;
	if (p->hasRange)
	{
		toNative(*p, p->min, spec->mRange.mMin, factory);
		toNative(*p, p->max, spec->mRange.mMax, factory);
	}
	for (const Item& item : p->list)
	{
		CsC_PropertyValue v{};
		toNative(*p, item.value, v, factory);
		spec->AddValue(&v);
	}
	return kSuccess;
}

EXPORT int CsC_Camera_SetHostStorage(int cameraId, uint32_t capacityMB)
{
	CAMERA(cameraId);
	changeValue(*d, *property(*d, pHostStorage), num(tUInt32, capacityMB));
	return kSuccess;
}

EXPORT int CsC_Camera_TriggerCapture(int cameraId)
{
	CAMERA(cameraId);
	auto im = std::make_shared<Image>();
	im->id = d->nextImage++;
	im->time = std::max((uint32_t)time(nullptr), d->lastTime + 1); // each image gets its own time stamp
	d->lastTime = im->time;
	im->iso = (uint32_t)property(*d, pIso)->value.i;
	im->shutter = property(*d, pShutter)->value.d;
	im->aperture = property(*d, pAperture)->value.d;
	im->whiteBalance = (int32_t)property(*d, pColorTemperature)->value.i;
	const Value& focus = property(*d, pFocusPoint)->value;
	im->focusX = (float)(focus.v[0] / kImageW);
	im->focusY = (float)(focus.v[1] / kImageH);
	char name[32];
	snprintf(name, sizeof name, "IMG_%04u.ppm", im->id);
	im->name = name;
	d->images.push_back(im);
	d->log.push_back("Captured " + im->name);
	EventPtr added = event(evImageAdded, d);
	added->image = im->id;
	post(added);
	if (d->subscribed[kPreviews])
	{
		EventPtr e = imageReady(*d, *im);
		e->preview = makePreview(*d, *im, d->format[kPreviews]);
		post(e);
	}
	if (d->subscribed[kFullImages])
	{
		EventPtr e = fullImageReady(*d, *im);
		if (e) post(e);
	}
	return kSuccess;
}

static void fillHandle(int handleId, const Device& d, const Image& im, CsC_StoredImageHandle& h, CsC_StringFactory* factory)
{
	h.mHandleId = handleId;
	h.mCameraId = d.camId;
	h.mImageId = im.id;
	h.mDate = im.time;
	h.mDevice = 4; // DeviceMask.Sd: the camera's card
	h.mConsistency = kConsistency;
	setString(h.mFilename, W(im.name), factory);
}
static int newHandle(const Device& d, const Image& im)
{
	int id = S().nextHandle++;
	S().handles[id] = {d.camId, im.id};
	return id;
}

EXPORT int CsC_Camera_AllImages(int cameraId, CsC_List<CsC_StoredImageHandle>* list, CsC_StringFactory* factory)
{
	CHECK(list);
	CHECK(factory);
	CAMERA(cameraId);
	list->Clear();
	for (auto& im : d->images)
		if (!im->gone)
		{
			CsC_StoredImageHandle h{};
			fillHandle(newHandle(*d, *im), *d, *im, h, factory);
			list->Add(&h);
		}
	return kSuccess;
}

//
// Transfers and feature packs
//
static void transfer(Device& d, bool firmware, const std::vector<uint8_t>* bytes, const std::string& what)
{
	int base = firmware ? evFirmwareBegin : evFileBegin;
	if (!bytes || bytes->empty())
	{
		d.log.push_back("Failed to transfer " + what);
		post(event(base + 3, &d));
		return;
	}
	post(event(base, &d));
	size_t chunk = std::max<size_t>(1, bytes->size() / 4);
	for (size_t sent = 0; sent < bytes->size();)
	{
		sent = std::min(bytes->size(), sent + chunk);
		EventPtr p = event(base + 1, &d);
		p->progress = (int)(sent * 100 / bytes->size());
		post(p);
	}
	EventPtr done = event(base + 2, &d);
	done->progress = 100;
	post(done);
	d.log.push_back("Transferred " + what + " (" + std::to_string(bytes->size()) + " bytes)");
}

EXPORT int CsC_Camera_UploadFile(int cameraId, uint32_t fileId, const char* filePath)
{
	CAMERA(cameraId);
	if (fileId != 10 && fileId != 201) return kErrorFileTransferUnsupportedFileId;
	std::ifstream in(filePath ? filePath : "", std::ios::binary);
	std::vector<uint8_t> bytes((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
	bool firmware = fileId == 10;
	transfer(*d, firmware, &bytes, std::string(firmware ? "firmware update " : "custom file ") + (filePath ? filePath : ""));
	if (!bytes.empty()) (firmware ? d->firmware : d->customFile) = bytes;
	return kSuccess;
}

EXPORT int CsC_Camera_UpdateCameraFirmware(int cameraId, const uint8_t* fwFileBuffer, uint64_t fwBufferSize)
{
	CAMERA(cameraId);
	std::vector<uint8_t> bytes(fwFileBuffer, fwFileBuffer + (fwFileBuffer ? fwBufferSize : 0));
	transfer(*d, true, &bytes, "firmware update");
	if (!bytes.empty()) d->firmware = bytes;
	return kSuccess;
}

EXPORT int CsC_Camera_DownloadFile(int cameraId, uint32_t fileId, const char* filePath)
{
	CAMERA(cameraId);
	std::vector<uint8_t> bytes;
	if (fileId == 201)
		bytes = d->customFile;
	else if (fileId == 104 || fileId == 107)
	{
		std::string text = "Camera " + d->model + " " + d->serial + "\n";
		for (const std::string& line : d->log) text += line + "\n";
		bytes.assign(text.begin(), text.end());
	}
	else
		return kErrorFileTransferUnsupportedFileId;
	std::ofstream out(filePath ? filePath : "", std::ios::binary);
	out.write((const char*)bytes.data(), bytes.size());
	out.close();
	transfer(*d, false, out ? &bytes : nullptr, "download of file " + std::to_string(fileId));
	return kSuccess;
}

EXPORT int CsC_Camera_EnableFeaturePack(int cameraId, const uint8_t* /*key*/, uint32_t /*keyLength*/, uint32_t* newProperties)
{
	// A licence check: the stand-in has no key that matches, so it refuses every key.
	CAMERA(cameraId);
	*newProperties = 0;
	d->log.push_back("Feature pack key refused");
	return kErrorFeaturePackKeyMismatch;
}

EXPORT int CsC_Camera_SupportsFeaturePackRequests(int cameraId, uint8_t* supports)
{
	CAMERA(cameraId);
	*supports = d->connection != 4; // the USB cameras take feature pack requests, the TCPIP ones don't
	return kSuccess;
}

//
// Stored image handles
//
#define HANDLE(id) Lock lock(S().mutex); auto entry = S().handles.find(id); if (entry == S().handles.end()) return kError; \
	Device* d = camera(entry->second.first); if (!d) return kErrorCameraNotOpen; \
	std::shared_ptr<Image> im = image(*d, entry->second.second); if (!im) return kError

EXPORT int CsC_StoredImageHandle_RequestBasicImageInfoAsync(int handleId)
{
	HANDLE(handleId);
	EventPtr e = imageReady(*d, *im);
	e->basicInfo = std::make_shared<Image>(*im);
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_RequestImageAsync(int handleId)
{
	HANDLE(handleId);
	EventPtr e = fullImageReady(*d, *im);
	if (!e) return kErrorImageReceiverAborted;
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_RequestPreviewAsync(int handleId, int format)
{
	HANDLE(handleId);
	EventPtr e = imageReady(*d, *im);
	e->preview = makePreview(*d, *im, format);
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_RequestTileAsync(int handleId, uint32_t x, uint32_t y, uint32_t w, uint32_t h, float scale, int format)
{
	HANDLE(handleId);
	EventPtr e = imageReady(*d, *im);
	e->tile = makeTile(*im, x, y, w, h, scale, format);
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_DeleteImage(int handleId)
{
	HANDLE(handleId);
	im->gone = true;
	d->log.push_back("Deleted " + im->name);
	EventPtr e = event(evImageRemoved, d);
	e->image = im->id;
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_RateImage(int handleId, int rating)
{
	HANDLE(handleId);
	im->rating = (uint32_t)rating;
	d->log.push_back("Rated " + im->name + " " + std::to_string(rating));
	EventPtr e = event(evImageEdited, d);
	e->image = im->id;
	post(e);
	return kSuccess;
}

EXPORT int CsC_StoredImageHandle_Release(int handleId)
{
	Lock lock(S().mutex);
	return S().handles.erase(handleId) ? kSuccess : kError;
}

//
// Subscriptions
//
#define SUBSCRIPTION(subs) CHECK(subs); CAMERA(subs->mCameraId); int kind = subs->mKind; (void)kind

static int subscription(int cameraId, CsC_Subscription* subs, int kind)
{
	CHECK(subs);
	CAMERA(cameraId);
	subs->mCameraId = cameraId;
	subs->mKind = kind;
	return kSuccess;
}
EXPORT int CsC_SubscriptionManager_Previews(int cameraId, CsC_Subscription* subs) { return subscription(cameraId, subs, kPreviews); }
EXPORT int CsC_SubscriptionManager_LiveView(int cameraId, CsC_Subscription* subs) { return subscription(cameraId, subs, kLiveView); }
EXPORT int CsC_SubscriptionManager_FullImages(int cameraId, CsC_Subscription* subs) { return subscription(cameraId, subs, kFullImages); }

EXPORT int CsC_Subscription_Subscribe(const CsC_Subscription* subs)
{
	SUBSCRIPTION(subs);
	if (d->subscribed[kind]) return kSuccess;
	d->subscribed[kind] = true;
	if (kind == kLiveView)
	{
		post(event(evLiveViewStarted, d));
		startLiveView(*d);
	}
	return kSuccess;
}

EXPORT int CsC_Subscription_Unsubscribe(const CsC_Subscription* subs)
{
	SUBSCRIPTION(subs);
	if (kind == kLiveView && d->subscribed[kind]) stopLiveView(*d);
	d->subscribed[kind] = false;
	return kSuccess;
}

EXPORT int CsC_Subscription_IsSupported(const CsC_Subscription* subs, uint8_t* supported)
{
	SUBSCRIPTION(subs);
	*supported = kind >= kPreviews && kind <= kFullImages;
	return kSuccess;
}

EXPORT int CsC_Subscription_IsSubscribed(const CsC_Subscription* subs, uint8_t* subscribed)
{
	SUBSCRIPTION(subs);
	*subscribed = d->subscribed[kind];
	return kSuccess;
}

EXPORT int CsC_Subscription_ImageFormatsSupported(const CsC_Subscription* subs, CsC_UIntList* formats)
{
	SUBSCRIPTION(subs);
	CHECK(formats);
	formats->Clear();
	formats->Add(fRGB24);
	return kSuccess;
}

EXPORT int CsC_Subscription_Format(const CsC_Subscription* subs, uint32_t* format)
{
	SUBSCRIPTION(subs);
	*format = d->format[kind];
	return kSuccess;
}

EXPORT int CsC_Subscription_SetFormat(const CsC_Subscription* subs, uint32_t format)
{
	SUBSCRIPTION(subs);
	if (format != fRGB24) return kErrorIncompatibleSubscriptionOptions;
	d->format[kind] = format;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_Crop(const CsC_Subscription* subs, CsC_ValueRect* crop)
{
	SUBSCRIPTION(subs);
	*crop = d->live.crop;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_SetCrop(const CsC_Subscription* subs, const CsC_ValueRect* crop)
{
	SUBSCRIPTION(subs);
	if (crop->pos.x < 0 || crop->pos.y < 0 || crop->size.width == 0 || crop->size.height == 0 ||
		crop->pos.x + crop->size.width > kLiveW || crop->pos.y + crop->size.height > kLiveH)
		return kErrorPropertyOutOfRange;
	d->live.crop = *crop;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_ResetCrop(const CsC_Subscription* subs)
{
	SUBSCRIPTION(subs);
	d->live.crop = {{0, 0}, {kLiveW, kLiveH}};
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_PreferredMaxDimension(const CsC_Subscription* subs, uint32_t* maxDimension)
{
	SUBSCRIPTION(subs);
	*maxDimension = d->live.maxDimension;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_SetPreferredMaxDimension(const CsC_Subscription* subs, uint32_t maxDimension)
{
	SUBSCRIPTION(subs);
	if (maxDimension == 0) return kErrorPropertyOutOfRange;
	d->live.maxDimension = maxDimension;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_FullImageSize(const CsC_Subscription* subs, CsC_ValueArea* size)
{
	SUBSCRIPTION(subs);
	*size = {kLiveW, kLiveH};
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_Lightness(const CsC_Subscription* subs, float* lightness)
{
	SUBSCRIPTION(subs);
	*lightness = d->live.lightness;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_SetLightness(const CsC_Subscription* subs, float lightness)
{
	SUBSCRIPTION(subs);
	if (!(lightness >= 0 && lightness <= 2)) return kErrorPropertyOutOfRange;
	d->live.lightness = lightness;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_SetWhiteBalancePoint(const CsC_Subscription* subs, const CsC_ValuePoint* point)
{
	SUBSCRIPTION(subs);
	if (point->x < 0 || point->y < 0 || point->x >= (int)kLiveW || point->y >= (int)kLiveH) return kErrorPropertyOutOfRange;
	d->live.hasWhitePoint = true;
	d->live.whitePoint = *point;
	return kSuccess;
}

EXPORT int CsC_LiveViewSubscription_ToString(const CsC_Subscription* subs, CsC_String* desc)
{
	SUBSCRIPTION(subs);
	CHECK(desc);
	const LiveViewState& lv = d->live;
	std::string s = std::string("LiveView ") + (d->subscribed[kLiveView] ? "subscribed" : "not subscribed") +
		", format " + std::to_string(d->format[kLiveView]) +
		", crop " + std::to_string(lv.crop.pos.x) + "," + std::to_string(lv.crop.pos.y) + " " +
		std::to_string(lv.crop.size.width) + "x" + std::to_string(lv.crop.size.height) +
		", preferred max dimension " + std::to_string(lv.maxDimension) +
		", full image size " + std::to_string(kLiveW) + "x" + std::to_string(kLiveH) +
		", lightness " + fmt(lv.lightness) + ", white balance point " +
		(lv.hasWhitePoint ? std::to_string(lv.whitePoint.x) + "," + std::to_string(lv.whitePoint.y) : "none");
	setString(*desc, W(s));
	return kSuccess;
}

//
// Listeners and notification events
//
#define LISTENER(id) Lock lock(S().mutex); auto found = S().listeners.find(id); \
	if (found == S().listeners.end()) return kErrorNotificationListenerNotRegistered; \
	Listener& l = *found->second

EXPORT int CsC_Listener_Create(uint32_t* listenerId)
{
	Lock lock(S().mutex);
	*listenerId = S().nextListener++;
	S().listeners[*listenerId] = std::make_shared<Listener>();
	return kSuccess;
}

EXPORT int CsC_Listener_Destroy(uint32_t listenerId)
{
	LISTENER(listenerId);
	l.destroyed = true;
	l.ready.notify_all();
	S().listeners.erase(found);
	return kSuccess;
}

EXPORT int CsC_Listener_EnableNotification(uint32_t listenerId, const EventType* type)
{
	LISTENER(listenerId);
	l.types.insert(type);
	return kSuccess;
}

EXPORT int CsC_Listener_DisableNotification(uint32_t listenerId, const EventType* type)
{
	LISTENER(listenerId);
	l.types.erase(type);
	return kSuccess;
}

EXPORT int CsC_Listener_EnableCameraNotification(uint32_t listenerId, int cameraId, const EventType* type)
{
	LISTENER(listenerId);
	l.cameraTypes.insert({cameraId, type});
	return kSuccess;
}

EXPORT int CsC_Listener_DisableCameraNotification(uint32_t listenerId, int cameraId, const EventType* type)
{
	LISTENER(listenerId);
	l.cameraTypes.erase({cameraId, type});
	return kSuccess;
}

EXPORT int CsC_Listener_EnablePropertyNotification(uint32_t listenerId, int cameraId, uint32_t propertyId, uint8_t isSpecificationChange)
{
	LISTENER(listenerId);
	l.properties.insert(std::make_tuple(cameraId, propertyId, isSpecificationChange != 0));
	return kSuccess;
}

EXPORT int CsC_Listener_DisablePropertyNotification(uint32_t listenerId, int cameraId, uint32_t propertyId, uint8_t isSpecificationChange)
{
	LISTENER(listenerId);
	l.properties.erase(std::make_tuple(cameraId, propertyId, isSpecificationChange != 0));
	return kSuccess;
}

EXPORT int CsC_Listener_EnableCatchAllNotifications(uint32_t listenerId, uint8_t enable)
{
	LISTENER(listenerId);
	l.catchAll = enable != 0;
	return kSuccess;
}

EXPORT int CsC_Listener_WakeUpWaitingThread(uint32_t listenerId)
{
	LISTENER(listenerId);
	l.queue.push_back(event(evSdkWakeUp));
	l.ready.notify_all();
	return kSuccess;
}

EXPORT int CsC_Listener_WaitForNotification(uint32_t listenerId, CsC_NotificationEventHandle* out, uint32_t timeoutMs, CsC_StringFactory* /*factory*/)
{
	CHECK(out);
	LISTENER(listenerId);
	std::shared_ptr<Listener> keep = found->second;
	const uint32_t kDefaultTimeoutMs = 5000;
	if (!l.ready.wait_for(lock, std::chrono::milliseconds(timeoutMs ? timeoutMs : kDefaultTimeoutMs), [&] { return !l.queue.empty() || l.destroyed; }))
		return kErrorNotificationTimeOut;
	if (l.destroyed) return kErrorNotificationListenerNotRegistered;
	EventPtr e = l.queue.front();
	l.queue.pop_front();
	int handle = S().nextEvent++;
	S().events[handle] = e;
	uint32_t category = e->type->category;
	*out = CsC_NotificationEventHandle{handle, e->cam, e->property, e->type, e->image, e->progress, e->hasFilename, e->hasCam,
		category == cCamera, category == cSdk, category == cProperty, category == cTransfer, category == cImage, 0, kConsistency};
	return kSuccess;
}

EXPORT int CsC_Listener_FreeNotificationEvent(int handleId)
{
	Lock lock(S().mutex);
	return S().events.erase(handleId) ? kSuccess : kErrorNotificationDoesNotExist;
}

#define EVENT(id) Lock lock(S().mutex); auto found = S().events.find(id); \
	if (found == S().events.end()) return kErrorNotificationDoesNotExist; \
	const Event& e = *found->second

static void fillBuffer(const Frame& f, CsC_ImageBuffer& b)
{
	b = CsC_ImageBuffer{f.dstW, f.dstH, f.srcX, f.srcY, f.srcW, f.srcH, f.scale, f.data.empty() ? nullptr : f.data.data(),
		f.data.size(), f.format, f.bufferType, kConsistency};
}
static uint32_t handOut(const FramePtr& f)
{
	uint32_t id = S().nextData++;
	S().data[id] = f;
	return id;
}

EXPORT int CsC_NotificationEvent_BasicImageInfo(int handleId, CsC_ImageFileBasicInfo* info)
{
	CHECK(info);
	EVENT(handleId);
	if (!e.basicInfo) return kErrorNotificationImageBufferNotFound;
	const Image& im = *e.basicInfo;
	info->dataId = 0;
	info->mAperture = (float)im.aperture;
	info->mShutter = (float)im.shutter;
	info->mFocusPointX = im.focusX;
	info->mFocusPointY = im.focusY;
	info->mFocalLength = 80;
	info->mWhiteBalance = im.whiteBalance;
	info->mCompression = 1; // uncompressed
	info->mOrientation = 1;
	info->mImageWidth = kImageW;
	info->mImageHeight = kImageH;
	info->mIso = im.iso;
	info->mRating = im.rating;
	info->mTimeStamp = im.time;
	info->mImageSize = fileSize();
	setString(info->mName, W(im.name));
	return kSuccess;
}

template <class T> static int imageFileBuffer(int handleId, T* out, FramePtr Event::*part)
{
	CHECK(out);
	EVENT(handleId);
	const FramePtr& f = e.*part;
	if (!f) return kErrorNotificationImageBufferNotFound;
	out->mDataId = handOut(f);
	out->mImageId = f->imageId;
	out->mErrorFlags = f->errors;
	fillBuffer(*f, out->mBuffer);
	return kSuccess;
}
EXPORT int CsC_NotificationEvent_Preview(int handleId, CsC_PreviewBuffer* preview) { return imageFileBuffer(handleId, preview, &Event::preview); }
EXPORT int CsC_NotificationEvent_Tile(int handleId, CsC_PreviewBuffer* tile) { return imageFileBuffer(handleId, tile, &Event::tile); }

EXPORT int CsC_NotificationEvent_LiveView(int handleId, CsC_LiveViewBuffer* liveView)
{
	CHECK(liveView);
	EVENT(handleId);
	if (!e.liveView) return kErrorNotificationImageBufferNotFound;
	const Frame& f = *e.liveView;
	liveView->mDataId = handOut(e.liveView);
	fillBuffer(f, liveView->mBuffer);
	liveView->mCompressionQuality = 100;
	liveView->mIsCompressed = 0;
	liveView->mSourceCrop = liveView->mRequestedCrop = f.crop;
	liveView->mSourceFullImageSize = f.full;
	return kSuccess;
}

EXPORT int CsC_NotificationEvent_FullImage(int handleId, CsC_FullImageBuffer* fullImage)
{
	CHECK(fullImage);
	EVENT(handleId);
	if (!e.fullImage) return kErrorNotificationImageBufferNotFound;
	const Frame& f = *e.fullImage;
	fullImage->mDataId = handOut(e.fullImage);
	fillBuffer(f, fullImage->mBuffer);
	setString(fullImage->mFileName, W(f.fileName));
	fullImage->mTransferTimeTotalMs = f.totalMs;
	fullImage->mTransferTimePayloadMs = f.payloadMs;
	return kSuccess;
}

static int release(uint32_t dataId)
{
	Lock lock(S().mutex);
	return S().data.erase(dataId) ? kSuccess : kErrorNotificationImageBufferNotFound;
}
EXPORT int CsC_NotificationEvent_ReleasePreview(uint32_t dataId) { return release(dataId); }
EXPORT int CsC_NotificationEvent_ReleaseTile(uint32_t dataId) { return release(dataId); }
EXPORT int CsC_NotificationEvent_ReleaseLiveView(uint32_t dataId) { return release(dataId); }
EXPORT int CsC_NotificationEvent_ReleaseFullImage(uint32_t dataId) { return release(dataId); }

EXPORT int CsC_NotificationEvent_StoredImageHandle(int handleId, CsC_StoredImageHandle* item)
{
	CHECK(item);
	EVENT(handleId);
	Device* d = camera(e.cam);
	std::shared_ptr<Image> im = d && e.image ? image(*d, e.image) : nullptr;
	if (!im) return kErrorNotificationImageBufferNotFound;
	fillHandle(newHandle(*d, *im), *d, *im, *item, nullptr);
	return kSuccess;
}

EXPORT int CsC_NotificationEvent_ImageFilename(int handleId, CsC_String* filename)
{
	CHECK(filename);
	EVENT(handleId);
	if (!e.hasFilename) return kErrorNotificationImageBufferNotFound;
	setString(*filename, W(e.filename));
	return kSuccess;
}

EXPORT int CsC_NotificationEvent_GetCameraInfo(int handleId, CsC_CameraInfo* info)
{
	CHECK(info);
	EVENT(handleId);
	if (e.device < 0) return kErrorNotificationImageBufferNotFound;
	const Device& d = S().devices[e.device];
	info->mIsValid = 1;
	info->mConnection = d.connection;
	setString(info->mName, W(d.model));
	setString(info->mSerial, W(d.serial));
	setString(info->mIpV4, W(d.ip));
	return kSuccess;
}

EXPORT int CsC_NotificationEvent_ToString(int handleId, CsC_String* desc)
{
	CHECK(desc);
	EVENT(handleId);
	std::string s = N(e.type->name);
	if (e.hasCam) s += " camera " + std::to_string(e.cam);
	if (e.property) s += " property " + std::to_string(e.property);
	if (e.image) s += " image " + std::to_string(e.image);
	if (e.type->category == cTransfer) s += " progress " + std::to_string(e.progress) + "%";
	if (e.device >= 0) s += " (" + S().devices[e.device].model + " " + S().devices[e.device].serial + ")";
	if (e.basicInfo) s += ", basic image info of " + e.basicInfo->name;
	const char* names[] = {"preview", "tile", "live view", "full image"};
	const FramePtr* frames[] = {&e.preview, &e.tile, &e.liveView, &e.fullImage};
	for (int i = 0; i < 4; i++)
		if (*frames[i])
			s += std::string(", ") + names[i] + " " + std::to_string((*frames[i])->dstW) + "x" + std::to_string((*frames[i])->dstH) +
				((*frames[i])->errors ? " with errors " + std::to_string((*frames[i])->errors) : "");
	if (e.hasFilename) s += ", file " + e.filename;
	setString(*desc, W(s));
	return kSuccess;
}

//
// Event types
//
EXPORT int CsC_BaseEventType_GetId(const EventType* type, uint32_t* id)
{
	if (!type) return kError;
	*id = type->id;
	return kSuccess;
}

EXPORT int CsC_BaseEventType_GetName(const EventType* type, CsC_String* name)
{
	CHECK(name);
	if (!type) return kError;
	setString(*name, type->name);
	return kSuccess;
}

EXPORT int CsC_BaseEventType_GetCategory(const EventType* type, uint32_t* category)
{
	if (!type) return kError;
	*category = type->category;
	return kSuccess;
}

#define EVENT_TYPE(function, index) EXPORT const EventType* function() { return &gEventTypes[index]; }
EVENT_TYPE(CsC_EventType_Invalid, evInvalid)
EVENT_TYPE(CsC_EventType_ImageTransferBegin, evImageTransferBegin)
EVENT_TYPE(CsC_EventType_ImageTransferProgress, evImageTransferProgress)
EVENT_TYPE(CsC_EventType_CameraImageReady, evImageReady)
EVENT_TYPE(CsC_EventType_CameraDisconnected, evDisconnected)
EVENT_TYPE(CsC_EventType_CameraLiveViewStarted, evLiveViewStarted)
EVENT_TYPE(CsC_EventType_CameraLiveViewStopped, evLiveViewStopped)
EVENT_TYPE(CsC_EventType_CameraNewLiveViewImage, evNewLiveViewImage)
EVENT_TYPE(CsC_EventType_CameraPropertyAdded, evPropertyAdded)
EVENT_TYPE(CsC_EventType_CameraPropertyRemoved, evPropertyRemoved)
EVENT_TYPE(CsC_EventType_CameraImageAdded, evImageAdded)
EVENT_TYPE(CsC_EventType_CameraImageRemoved, evImageRemoved)
EVENT_TYPE(CsC_EventType_CameraImageEdited, evImageEdited)
EVENT_TYPE(CsC_EventType_CameraImageNewList, evImageNewList)
EVENT_TYPE(CsC_EventType_CameraPreviewReady, evPreviewReady)
EVENT_TYPE(CsC_EventType_CameraTileReady, evTileReady)
EVENT_TYPE(CsC_EventType_CameraImageBasicImageInfo, evBasicImageInfo)
EVENT_TYPE(CsC_EventType_FirmwareTransferBegin, evFirmwareBegin)
EVENT_TYPE(CsC_EventType_FirmwareTransferProgress, evFirmwareProgress)
EVENT_TYPE(CsC_EventType_FirmwareTransferDone, evFirmwareDone)
EVENT_TYPE(CsC_EventType_FirmwareTransferError, evFirmwareError)
EVENT_TYPE(CsC_EventType_FileTransferBegin, evFileBegin)
EVENT_TYPE(CsC_EventType_FileTransferProgress, evFileProgress)
EVENT_TYPE(CsC_EventType_FileTransferDone, evFileDone)
EVENT_TYPE(CsC_EventType_FileTransferError, evFileError)
EVENT_TYPE(CsC_EventType_SdkWakeUp, evSdkWakeUp)
EVENT_TYPE(CsC_EventType_SdkCameraFound, evSdkCameraFound)
EVENT_TYPE(CsC_EventType_SdkCameraRemoved, evSdkCameraRemoved)
EVENT_TYPE(CsC_EventType_SdkCameraOpened, evSdkCameraOpened)
EVENT_TYPE(CsC_EventType_SdkCameraClosed, evSdkCameraClosed)
EVENT_TYPE(CsC_PropertyEventType_PropertyValueChange, evValueChange)
EVENT_TYPE(CsC_PropertyEventType_PropertySpecificationChange, evSpecificationChange)
