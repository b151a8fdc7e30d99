/* Stand-in for the gateway's native helper Pharmpay_Util.dll (built as Pharmpay_Util.dll, a shared library, beside
   Bradalio_CatSvr.exe). Util_LoadServiceReg(regkey, keyid, des, des_size) gives the value that the gateway keeps
   under regkey/keyid. Here those values live in a plain settings file, Pharmpay_Util.ini in the working folder:
       [regkey]
       keyid=value
   read with the kernel32 stand-in's GetPrivateProfileString. des receives the value ("" when it is missing);
   the result is the value's length. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path);

int Util_LoadServiceReg(const char *regkey, const char *keyid, char *des, int des_size)
{
    return GetPrivateProfileString(regkey, keyid, "", des, des_size, "Pharmpay_Util.ini");
}
