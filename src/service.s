; The script that the wizard's installed service runs, in its plainest working form. It reads the settings that
; the wizard saves; then, in a loop, it logs on, sends each file of the upload folder to /send and moves it into the
; archive folder (or deletes it when none is set), receives /receive into the download folder, logs off and waits a
; minute. When email is on, a failure is mailed to SMTP To.

GETPROPERTY 'Logon Server' server
GETPROPERTY 'Logon Username' user
GETPROPERTY 'Logon Detail' pw
GETPROPERTY 'Upload Folder' upload
GETPROPERTY 'Archive Folder' archive
GETPROPERTY 'Download Folder' download
GETPROPERTY 'Use Email' useemail

:loop
FTPLOGON '%server%' /servertype=FTPSIMP /timeout=30 /user='%user%' /pw='%pw%'
IFERROR GOTO failed

; Send each file of the upload folder, then archive or delete it
FTPCD '/send'
IFERROR GOTO failed
:send
GETNEXTFILE '%upload%\*' file
IFERROR GOTO receive
SENDFILE '%upload%\%file%' /nostatus
IFERROR GOTO failed
IFSTRCMP '%archive%' '' GOTO delete
MOVE '%upload%\%file%' '%archive%\%file%'
GOTO send
:delete
DELETE '%upload%\%file%'
GOTO send

; Receive the waiting files into the download folder
:receive
FTPCD '/receive'
IFERROR GOTO failed
WORKINGDIR '%download%'
RCVFILE '*' /nostatus
GOTO wait

:failed
IFSTRCMP '%useemail%' 'true' GOTO mail
GOTO wait
:mail
GETPROPERTY 'SMTP Server' smtpserver
GETPROPERTY 'SMTP Port' smtpport
GETPROPERTY 'SMTP SSL' smtpssl
GETPROPERTY 'SMTP Username' smtpuser
GETPROPERTY 'SMTP Password' smtppw
GETPROPERTY 'SMTP From' smtpfrom
GETPROPERTY 'SMTP To' smtpto
CREATEMAIL 'Service Notifications' '%smtpfrom%' 'Transfer failed' 'The service could not transfer files; see its log.' ''
SENDMAIL '%smtpserver%' '' '%smtpto%' %smtpssl% /port=%smtpport% /user='%smtpuser%' /pw='%smtppw%'

:wait
FTPLOGOFF
PAUSE /for=60
GOTO loop
