#!/usr/bin/env bash
# Starts the update server: Debian's vsftpd on 127.0.0.1:21, serving
# $FTP_ROOT/Update/Mart/Pda/MART_PDA_SERVER/ to the user and password UPDATER_SERVER logs in with.
# Needs root (apt-get install vsftpd). Put UpdateFiles.xml and the files it lists in that folder.
set -euo pipefail
FTP_ROOT=${FTP_ROOT:-/srv/mart-ftp}
id ftpuser >/dev/null 2>&1 || useradd -d "$FTP_ROOT" -s /bin/sh ftpuser
echo 'ftpuser:YOUR_FTP_PASSWORD' | chpasswd
mkdir -p "$FTP_ROOT/Update/Mart/Pda/MART_PDA_SERVER" /var/run/vsftpd/empty
chown -R ftpuser "$FTP_ROOT"
cat > /etc/vsftpd-mart.conf <<CONF
listen=YES
listen_address=127.0.0.1
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=NO
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_min_port=40000
pasv_max_port=40100
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
CONF
pkill -x vsftpd || true
vsftpd /etc/vsftpd-mart.conf
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/21) 2>/dev/null && exit 0; sleep 0.1; done
echo "vsftpd did not start" >&2; exit 1
