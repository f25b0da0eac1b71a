<?php
// Stands in for a Nextcloud server's WebDAV files endpoint (for tests and tries only), on Debian's php-sabre-dav:
// NEXTCLOUD_DATA=folder NEXTCLOUD_USER=user NEXTCLOUD_APP_PASSWORD=secret php -S 127.0.0.1:8080 stubs/nextcloud/server.php
require_once 'Sabre/autoload.php';

if (($_SERVER['HTTP_AUTHORIZATION'] ?? '') !== 'Bearer ' . getenv('NEXTCLOUD_APP_PASSWORD')) {
    http_response_code(401);
    return;
}

$data = getenv('NEXTCLOUD_DATA');
$userFolder = $data . '/' . getenv('NEXTCLOUD_USER');
is_dir($userFolder) || mkdir($userFolder, 0777, true);

$server = new \Sabre\DAV\Server(new \Sabre\DAV\FS\Directory($data));
$server->setBaseUri('/remote.php/dav/files/');
$server->exec();
